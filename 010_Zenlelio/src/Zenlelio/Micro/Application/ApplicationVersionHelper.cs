/*
 * The version details of the application's binaries (the .dll and .exe files of the program folder),
 * as ApplicationBinariesVersionInfoWindow lists them and as one text (one line per file).
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace Zenlelio.Micro.Application
{
    public static class ApplicationVersionHelper
    {
        /// <summary>
        /// The version information of every .dll and .exe in the program folder, by file name.
        /// </summary>
        public static IEnumerable<FileVersionInfo> GetBinariesVersionInfos()
        {
            string folder = GetProgramFolder();
            if (!Directory.Exists(folder))
            {
                return Enumerable.Empty<FileVersionInfo>();
            }

            return Directory.GetFiles(folder)
                .Where(file => file.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                .OrderBy(file => Path.GetFileName(file), StringComparer.OrdinalIgnoreCase)
                .Select(FileVersionInfo.GetVersionInfo)
                .ToList();
        }

        /// <summary>
        /// One line per binary: file name, file version and product version, tab separated.
        /// </summary>
        public static string GetBinariesVersionInformationText()
        {
            var text = new StringBuilder();
            foreach (FileVersionInfo info in GetBinariesVersionInfos())
            {
                text.Append(Path.GetFileName(info.FileName)).Append('\t')
                    .Append(info.FileVersion).Append('\t')
                    .Append(info.ProductVersion).AppendLine();
            }

            return text.ToString();
        }

        private static string GetProgramFolder()
        {
            ApplicationEnvironment environment = ApplicationEnvironment.Instance;
            string folder = environment != null ? environment.GetFolderPath(SpecialFolder.Program) : null;
            return string.IsNullOrEmpty(folder) ? AppDomain.CurrentDomain.BaseDirectory : folder;
        }
    }
}

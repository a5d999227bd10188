/*
 * Starts the ImageJ executable with command-line arguments, either passed directly or pointing to
 * a one-macro .ijm file written to a temporary path and handed over with -macro. Process.Start
 * returns without waiting for ImageJ, so callers never see the outcome of the run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Extensions.ImageJ;

namespace Zenlelio.Micro.ImageJPlugin._Core
{
    public static class ImageJProcessCaller
    {
        internal static void ExecuteMacro(string tempMacroFile, string mode)
        {
            // The mode comes before the path with a single space between them; the path is
            // quoted.
            Execute(mode + " \"" + tempMacroFile + "\"");
        }

        internal static void Execute(string args)
        {
            Process.Start(ImageJCaller.Executable, args);
        }

        internal static void Run(string command, string args)
        {
            //Send the full JRun command to imageJ
            string macroContent = string.Format
                (
                "   \r\n" +
                "    macro 'ZENmacro' {{\r\n" +
                "    run (\"{0}\",\"{1}\");\r\n" +
                "    }}\r\n", command, args.Replace("\\", "\\\\")
                );
            string macroFile = CreateMacroFile(macroContent);
            ExecuteMacro(macroFile, "-macro");
        }

        internal static string CreateMacroFile(string contents)
        {
            string tmpPath = ImageJUtils.GetTempName(".ijm", "Macro");
            // The path is registered as a temporary file before anything is written, so it is
            // tracked even if the write fails.
            ImageJUtils.AddTmpFile(tmpPath);
            try
            {
                // The text is encoded with the system default code page, without a byte order
                // mark.
                Byte[] info = Encoding.Default.GetBytes(contents);
                using (FileStream fs = new FileStream(tmpPath, FileMode.Create))
                {
                    fs.Write(info, 0, info.Length);
                }
                return tmpPath;
            }
            catch (IOException io)
            {
                ExtendedMessageBox.Show(io.ToString());
                // On an IOException the error is shown and the same path is still returned, so Run
                // passes it to ImageJ either way.
                return tmpPath;
            }
            
        }
    }
}

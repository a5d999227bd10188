/*
 * Wraps one application workspace for scripts and moves it to and from disk. Save exports it
 * through the configuration manager. Load takes a workspace package file and creates a new
 * workspace named after the file. It then copies each package part into that workspace's directory
 * and refreshes the application's workspace list so the new entry can be found. IsInsideDirectory
 * limits where extracted parts may be written.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Runtime.InteropServices;

namespace Zenlelio.Micro.Scripting
{
    public class ZenWorkspace : StandardOleMarshalObject
    {
        private Zenlelio.Micro.Workspace workspace;

        public ZenWorkspace()
        {
            
        }
        internal ZenWorkspace(Zenlelio.Micro.Workspace workspace)
        {
            this.workspace = workspace;
        }

        
        internal Zenlelio.Micro.Workspace Workspace
        {
            get
            {
                return workspace;
            }
        }

        public bool Save(String fileName)
        {
            Zenlelio.Micro.Application.ConfigurationManager.ExportWorkspace(workspace, fileName);
            // Always reports true; failures surface only as exceptions from the export call.
            return true;
        }

        public void Load(String fileName)
        {
            if (!File.Exists(fileName))
                throw new System.ArgumentException("Specified file does not exist.");

            // The comparison is ordinal and case-sensitive, so a name ending in ".CZW" is
            // rejected.
            if (Path.GetExtension(fileName) != ".czw")
                throw new ArgumentException("Specified file is invalid. Must have a czw extension.");

            workspace = Zenlelio.Micro.Application.ConfigurationManager.Instance.CreateNewItem(Path.GetFileNameWithoutExtension(fileName), false);
            // If no workspace item could be created, nothing is extracted and the workspace list
            // is not refreshed.
            if (workspace == null) return;

            using (Package pkg = Package.Open(fileName, FileMode.Open, FileAccess.Read))
            {
                // Use the part URI to extract the part name.
                const int bufferSize = 4096;
                PackagePartCollection parts = pkg.GetParts();

                foreach (PackagePart part in parts)
                {
                    string uri = part.Uri.ToString();
                    int pos = uri.LastIndexOf("/");
                    if (pos >= 0)
                    {
                        // Only the last URI segment is kept, so "/a/b/layout.xml" becomes
                        // "layout.xml" and the package's folder structure is flattened into one
                        // directory.
                        string partName = uri.Substring(++pos);

                        String target = Path.Combine(workspace.Directory, partName);
                        if (!IsInsideDirectory(workspace.Directory, target))
                            continue;

                        using (Stream source = part.GetStream(FileMode.Open, FileAccess.Read))
                        {
                            using (Stream destination = File.Create(target))
                            {
                                byte[] buffer = new Byte[bufferSize];
                                int read;
                                while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                                {
                                    destination.Write(buffer, 0, read);
                                }
                            }
                        }
                    }
                }
            }

            ZenWrapperCore.Instance.Application.Workspaces.Refresh();
        }

        private static bool IsInsideDirectory(string directory, string path)
        {
            // A null or empty directory is taken as the current directory. A trailing separator is
            // added so that C:\ws does not also accept C:\ws2\file. Example: C:\ws with
            // C:\ws\..\x.txt resolves to C:\x.txt, which lacks the C:\ws\ prefix, so the result is
            // false.
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(directory) ? "." : directory);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
    }
}

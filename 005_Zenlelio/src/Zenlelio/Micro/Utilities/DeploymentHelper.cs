using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Zenlelio.Micro.Utilities
{
    /// <summary>
    /// Copies files and folders as described by a deployment configuration.
    /// </summary>
    public static class DeploymentHelper
    {
        #region Methods

        /// <summary>
        /// Copies files and folders from a location to a destination. The result is the list of copied files.
        /// </summary>
        /// <param name="xmlDocument">Xml document containing the configuration for the file copying.</param>
        /// <param name="rootDirectory">Root directory in which the file copying occurs.</param>
        /// <param name="destination">Destination for the copying process.</param>
        /// <param name="returnFilesOnly">If true, only files will be returned, but not really copied.</param>
        /// <param name="filter">Filters the configuration groups to be copied by the specified name.</param>
        /// <returns></returns>
        /// <exception cref="FileNotFoundException"></exception>
        public static List<string> CopyFiles(XDocument xmlDocument, string rootDirectory, string destination, bool returnFilesOnly = false, string filter = null)
        {
            List<string> result = new List<string>();

            if (xmlDocument == null)
                return result;

            XStorage storage = new XStorage(xmlDocument.Root);

            if (storage.Name != "DeploymentConfiguration")
                return result;

            // An included configuration is read only when the call came through the file name
            // overload, because only that sets xmlDocumentPath; its files come before the local
            // ones.
            string includeFileName = storage.GetAttributeValue("Include", null);
            if (!String.IsNullOrEmpty(includeFileName))
            {
                if (!String.IsNullOrEmpty(xmlDocumentPath))
                {
                    string includeFilePath = Path.Combine(xmlDocumentPath, includeFileName);
                    if (File.Exists(includeFilePath))
                    {
                        // The nested call resets xmlDocumentPath to null when it returns, so a
                        // second include level is ignored.
                        result.AddRange(CopyFiles(includeFilePath, rootDirectory, destination, returnFilesOnly, filter));
                    }
                    else
                    {
                        result.AddRange(CopyFiles(Path.GetFullPath(includeFileName), rootDirectory, destination, returnFilesOnly, filter));
                    }
                }
            }

            foreach (XStorage configurationGroup in storage.GetElements(null))
            {
                if (configurationGroup.Name == "ConfigurationGroup")
                {
                    string configGroupName = configurationGroup.GetAttributeValue("Name", null);
                    // Without a filter only groups that have no Name are used; with a filter only
                    // the group of exactly that name.
                    if (!String.IsNullOrEmpty(filter))
                    {
                        if (configGroupName != filter)
                            continue;
                    }
                    else
                    {
                        if (!String.IsNullOrEmpty(configGroupName))
                            continue;
                    }

                    string relativePath = configurationGroup.GetAttributeValue("Path", null);

                    foreach (XStorage element in configurationGroup.GetElements(null))
                    {
                        if (element.Name == "File")
                        {
                            string sourceFileName = element.GetAttributeValue("Name", null);
                            if (!String.IsNullOrEmpty(sourceFileName))
                            {
                                if (String.IsNullOrEmpty(relativePath))
                                {
                                    sourceFileName = Path.GetFullPath(Path.Combine(rootDirectory, sourceFileName));
                                }
                                else
                                {
                                    sourceFileName = Path.GetFullPath(Path.Combine(rootDirectory, relativePath, sourceFileName));
                                }
                                // Missing files are skipped without error and are not listed in
                                // the result.
                                if (File.Exists(sourceFileName))
                                {
                                    // Added even when returnFilesOnly is false, so the result
                                    // lists files whether or not they were copied.
                                    result.Add(sourceFileName);

                                    if (!returnFilesOnly)
                                    {
                                        string destinationRelativePath = element.GetAttributeValue("DestinationPath", null);
                                        string destinationFileName = null;
                                        if (!String.IsNullOrEmpty(destinationRelativePath))
                                        {
                                            string destinationFullPath = Path.Combine(destination, destinationRelativePath);
                                            if (!Directory.Exists(destinationFullPath))
                                                Directory.CreateDirectory(destinationFullPath);
                                            destinationFileName = Path.Combine(destinationFullPath, Path.GetFileName(sourceFileName));
                                        }
                                        else
                                        {
                                            destinationFileName = Path.Combine(destination, Path.GetFileName(sourceFileName));
                                        }

                                        CopyFile(sourceFileName, destinationFileName);
                                    }
                                }
                            }
                        }
                        else if (element.Name == "Folder")
                        {
                            string sourceFolder = element.GetAttributeValue("Name", null);
                            if (!String.IsNullOrEmpty(sourceFolder))
                            {
                                // The target keeps the folder name from the XML, without the group
                                // Path.
                                string targetFldr = Path.Combine(destination, sourceFolder);
                                if (String.IsNullOrEmpty(relativePath))
                                {
                                    sourceFolder = Path.GetFullPath(Path.Combine(rootDirectory, sourceFolder));
                                }
                                else
                                {
                                    sourceFolder = Path.GetFullPath(Path.Combine(rootDirectory, relativePath, sourceFolder));
                                }
                                if (Directory.Exists(sourceFolder))
                                {
                                    // Copying is skipped when the source is the working directory.
                                    string curDir = Path.GetFullPath(Environment.CurrentDirectory);
                                    if (!StringComparer.OrdinalIgnoreCase.Equals(curDir, sourceFolder)) // do not delete current directory!
                                    {
                                        bool recurse = element.GetAttributeValue("Recursive", false);
                                        DirectoryInfo sourceDir = new DirectoryInfo(sourceFolder);
                                        DirectoryInfo targetDir = new DirectoryInfo(targetFldr);

                                        // Files copied from folders are never added to the result.
                                        if (!returnFilesOnly)
                                        {
                                            CopyAll(sourceDir, targetDir, recurse);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Copies files and folders from a location to a destination. The result is the list of copied files.
        /// </summary>
        /// <param name="configFileName">Filename of the xml document containing the configuration for the file copying.</param>
        /// <param name="rootDirectory">Root directory in which the file copying occurs.</param>
        /// <param name="destination">Destination for the copying process.</param>
        /// <param name="returnFilesOnly">If true, only files will be returned, but not really copied.</param>
        /// <param name="filter">Filters the configuration groups to be copied by the specified name.</param>
        /// <returns></returns>
        /// <exception cref="FileNotFoundException"></exception>
        public static List<string> CopyFiles(string configFileName, string rootDirectory, string destination, bool returnFilesOnly = false, string filter = null)
        {
            if (!File.Exists(configFileName))
                return new List<string>();

            // The directory is kept in a per-thread static field for the include lookup.
            xmlDocumentPath = Path.GetDirectoryName(configFileName);
            List<string> result;
            try
            {
                result = CopyFiles(XDocument.Load(configFileName), rootDirectory, destination, returnFilesOnly, filter);
            }
            finally
            {
                // Reset even if loading or copying throws.
                xmlDocumentPath = null;
            }

            return result;
        }

        #endregion

        #region Implementation

        [ThreadStatic]
        private static string xmlDocumentPath;

        /// <summary>
        /// Existing files in the target are never deleted; files are only added or overwritten by
        /// CopyFile.
        /// </summary>
        public static void CopyAll(DirectoryInfo source, DirectoryInfo target, bool recursive)
        {
            // to prevent errors when deploying to completely new directory, the folder must exist.
            if (!Directory.Exists(target.FullName))
                Directory.CreateDirectory(target.FullName);

            // Copy each file into it’s new directory.
            foreach (FileInfo fi in source.GetFiles())
            {
                CopyFile(fi.FullName, Path.Combine(target.ToString(), fi.Name));
            }

            // Copy each subdirectory using recursion.
            if (recursive)
            {
                foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
                {
                    DirectoryInfo nextTargetSubDir =
                        target.CreateSubdirectory(diSourceSubDir.Name);
                    
                    CopyAll(diSourceSubDir, nextTargetSubDir, recursive);
                }
            }
        }
        private static void CopyFile(string sourceFileName, string destinationFileName)
        {
            FileInfo source = new FileInfo(sourceFileName);
            FileInfo dest = new FileInfo(destinationFileName);

            bool doCopy = false;
            bool readOnly = false;
            // A copy happens for a new target or a newer source; equal or older sources leave the
            // target alone.
            if (!File.Exists(destinationFileName)) // new file -> copy file!
            {
                doCopy = true;
            }
            else if (source.LastWriteTime > dest.LastWriteTime) // old file -> copy only if source is newer!
            {
                doCopy = true;
                // A read-only target has the attribute cleared for the overwrite and then set
                // again.
                readOnly = dest.IsReadOnly;
            }

            if (doCopy)
            {
                try
                {
                    if (File.Exists(source.FullName))
                    {
                        // All other attributes of the target are replaced by Normal and then
                        // ReadOnly.
                        if (readOnly) File.SetAttributes(dest.FullName, FileAttributes.Normal);
                        File.Copy(source.FullName, destinationFileName, true);
                        if (readOnly) File.SetAttributes(dest.FullName, FileAttributes.ReadOnly);
                    }
                }
                catch (Exception)
                {
                    // do not notify user about copy error anymore! 
                }
            }
        }

        #endregion
    }
}

/*
 * Extension methods over IEnvironmentService that turn its special-folder paths into file system
 * work: listing culture subfolders, creating a folder, listing every folder path, and searching
 * for files. The search builds one wildcard pattern per extension and walks each requested special
 * folder, or a subfolder of it. GetAccessibleFiles lists each folder and skips the folders it may
 * not read. The matches are then merged into a list the caller owns, in place: entries no longer
 * found are removed and new ones are appended, so a bound list keeps its existing items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Logging;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Interfaces
{
    public static class EnvironmentServiceExtensions
    {
        /// <summary>
        /// Shared by all calls; only the NullReferenceException handler in FindFiles writes to it.
        /// </summary>
        private static readonly ILogger Log = new Logger(typeof(EnvironmentServiceExtensions));

        /// <summary>
        /// Gets all culture ids which have been installed in the program environment
        /// </summary>
        public static IEnumerable<string> GetAvailableCultureIds(this IEnvironmentService service)
        {
            string programFolder = service.GetFolderPath(SpecialFolder.Program);
            string programResourcesFolder = service.GetFolderPath(SpecialFolder.ProgramResources);

            var cultureList = new List<string>();

            // Missing folders are skipped, so the program folder's cultures are still returned
            // when there is no resources folder.
            foreach (string folder in new[] { programFolder, programResourcesFolder}.Where(Directory.Exists))
            {
                IEnumerable<string> directories = Directory.EnumerateDirectories(folder, "*.");
                foreach (string directory in directories)
                {
                    string cultureId = Path.GetFileName(directory)!;
                    // Accepts a two-letter name such as "de", or five or more characters with a
                    // hyphen at index 2 such as "en-US" or "zh-Hans"; "abc" or "en_US" are
                    // rejected.
                    var isCultureId = (cultureId.Length == 2) ||
                        ((cultureId.Length >= 5) && cultureId[2] == '-');

                    if (isCultureId)
                    {
                        cultureList.Add(cultureId.ToLowerInvariant());
                    }
                }
            }

            // Because names are lowercased first, the same culture found in both folders, or in
            // different case, appears once: "en-US" and "en-us" both give "en-us".
            return cultureList.Distinct();
        }

        /// <summary>
        /// Gets the path of a special folder, optionally combined with a subfolder.
        /// </summary>
        /// <returns>The folder path.</returns>
        /// <remarks>Only creates the directory if it does not exist.</remarks>
        public static string? CreateDirectory(this IEnvironmentService service, SpecialFolder folder, string? subfolder = null)
        {
            // Null when the service has no path for this folder; then nothing is created and null
            // is returned.
            string? programFolder = service.GetFolderPath(folder);
            if (programFolder != null)
            {
                // Now add a subfolder
                if (subfolder != null)
                {
                    programFolder = Path.Combine(programFolder, subfolder);
                }
                // Create the folder, if it does not exist
                if (!Directory.Exists(programFolder))
                {
                    // Directory.CreateDirectory also creates missing parent folders, so a nested
                    // subfolder works.
                    Directory.CreateDirectory(programFolder);
                }
            }

            return programFolder;
        }

        public static DocumentInfoCollection FindFiles(this IEnvironmentService service, string? subfolder, SpecialFolder[] specialFolders, string? searchName, string[]? fileExtensions, FindFileModes modes)
        {
            // A fresh, empty collection takes the branch below that adds every match as found.
            var infos = new DocumentInfoCollection();
            service.FindFiles(subfolder, specialFolders, searchName, fileExtensions, modes, infos);
            return infos;
        }

        public static IEnumerable<KeyValuePair<SpecialFolder, string?>> AllFolders(this IEnvironmentService service)
        {
            // Lazy: GetFolderPath runs for each enum value only as the sequence is iterated, and
            // the path in a pair may be null.
            foreach (SpecialFolder folder in Enum.GetValues(typeof(SpecialFolder)))
            {
                yield return new (folder, service.GetFolderPath(folder));
            }
        }

        /// <summary>
        /// This will be used by controls which show available files,
        /// as ListBox will keep a list of all files.
        /// The given collection is updated with the matching files.
        /// </summary>
        public static void FindFiles(this IEnvironmentService service, string? subfolder, SpecialFolder[] specialFolders, string? searchName, string[]? fileExtensions, FindFileModes modes, IList<DocumentInfo> collectionToUpdate)
        {
            if (collectionToUpdate == null)
            {
                throw new ArgumentNullException(nameof(collectionToUpdate));
            }

            if (searchName == null)
            {
                searchName = "*";
            }

            if (fileExtensions == null)
            {
                // With both defaults the single pattern becomes "*.*".
                fileExtensions = ["*"];
            }

            try
            {
                var scopeInfoList = new DocumentInfoCollection();

                foreach (string extension in fileExtensions)
                {
                    string pattern = searchName;
                    // The dot is added only when missing: searchName "*" with "txt" or ".txt" both
                    // give "*.txt", and "report" with ".log" gives "report.log".
                    if (!extension.StartsWith(".", false, CultureInfo.InvariantCulture))
                    {
                        pattern += ".";
                    }

                    // Reset for each extension, so it only stops one resolved path from being
                    // searched twice for the same extension, as when two special folders share a
                    // path.
                    var fileList = new List<string>();
                    pattern += extension;

                    foreach (SpecialFolder folder in specialFolders)
                    {
                        string? path = service.GetFolderPath(folder);
                        if (path != null)
                        {
                            // A null or empty subfolder searches the special folder itself.
                            if (!string.IsNullOrEmpty(subfolder))
                            {
                                path = Path.Combine(path, subfolder);
                            }

                            if (Directory.Exists(path))
                            {
                                if (!fileList.Contains(path))
                                {
                                    fileList.Add(path);
                                    try
                                    {
                                        var specialFolderFileList = GetAccessibleFiles(path, pattern, (modes & FindFileModes.Recursive) != 0);
                                        foreach (string filePath in specialFolderFileList)
                                        {
                                            // When two special folders hold the same file for
                                            // different extensions, each DocumentInfo keeps the
                                            // folder it was found through.
                                            var infoOfFile = new DocumentInfo(new FileInfo(filePath), folder);
                                            scopeInfoList.Add(infoOfFile);
                                        }
                                        // FirstMatch ends only the folder loop for the current
                                        // extension once a folder yields a file; later extensions
                                        // are still searched in every folder. With extensions
                                        // "txt" and "log", a hit in the first folder skips the
                                        // other folders for "txt" only.
                                        if ((modes & FindFileModes.FirstMatch) != 0)
                                        {
                                            // We found something, and first match applied
                                            if (specialFolderFileList.Length != 0)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    catch (UnauthorizedAccessException)
                                    {
                                    }
                                }
                            }
                        }
                    }
                }

                // Update the given collection
                if (collectionToUpdate.Count > 0)
                {
                    // Remove obsolete items
                    for (int i = collectionToUpdate.Count - 1; i >= 0; i--)
                    {
                        // The loop runs backward so that RemoveAt does not shift entries not yet
                        // checked.
                        var info = collectionToUpdate[i];
                        // Null entries are left in place.
                        if (info != null)
                        {
                            bool isObsolete = true;
                            foreach (var newInfo in scopeInfoList)
                            {
                                // This match is case-sensitive, unlike the add step below. An old
                                // "C:\Data\A.txt" with a found "c:\data\a.txt" is removed here and
                                // then added again, so the list ends with the spelling found on
                                // disk.
                                if (info.FileInfo.FullName == newInfo.FileInfo.FullName)
                                {
                                    isObsolete = false;
                                    break;
                                }
                            }

                            if (isObsolete)
                            {
                                collectionToUpdate.RemoveAt(i);
                            }
                        }
                    }

                    // Add new items
                    for (int i = 0; i < scopeInfoList.Count; i++)
                    {
                        // New entries are appended in the order found, so existing entries keep
                        // their positions.
                        var info = scopeInfoList[i];
                        if (info != null)
                        {
                            bool isNew = true;

                            // Entries added earlier in this loop are compared too, so a file found
                            // twice is added only once, for example when it matches both "*" and
                            // "txt".
                            foreach (var oldInfo in collectionToUpdate)
                            {
                                // File systems on Windows ignore the case, so this would lead to duplicates.
                                if (string.Equals(oldInfo.FileInfo.FullName, info.FileInfo.FullName, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    isNew = false;
                                    break;
                                }
                            }

                            if (isNew)
                            {
                                collectionToUpdate.Add(info);
                            }
                        }
                    }
                }
                else
                {
                    // The collection is empty - we can just add what we found
                    foreach (var info in scopeInfoList)
                    {
                        // No duplicate check here, so a file matched by two extensions is added
                        // twice.
                        collectionToUpdate.Add(info);
                    }
                }
            }
            catch (NullReferenceException ee)
            {
                try
                {
                    // Only NullReferenceException is caught; other exceptions from the service or
                    // the file system propagate. Changes already made to collectionToUpdate stay
                    // either way.
                    Log.ErrorFormat("EnvironmentServiceExtensions.FindFiles() encountered an exception: {0}", ee.Message);
                }
                catch (NullReferenceException)
                {
                }
            }
        }

        /// <summary>
        /// Finds the files of a folder, and of its subfolders when recursive, skipping the
        /// subfolders that can't be read instead of losing the whole search.
        /// </summary>
        private static string[] GetAccessibleFiles(string path, string pattern, bool recursive)
        {
            var files = new List<string>();
            try
            {
                // This folder's files come first, then each subfolder's files, depth first.
                files.AddRange(Directory.GetFiles(path, pattern, SearchOption.TopDirectoryOnly));
                if (recursive)
                {
                    // If listing subfolders fails after GetFiles succeeded, this folder's files
                    // are still kept.
                    foreach (string directory in Directory.GetDirectories(path))
                    {
                        files.AddRange(GetAccessibleFiles(directory, pattern, true));
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
            }

            // An unreadable folder gives an empty array, and the caller goes on to the next
            // folder.
            return files.ToArray();
        }
    }
}

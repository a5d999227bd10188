/*
 * Keeps process-wide state for passing images to the external tool: a temp folder created on first
 * use, a list of temporary paths that callers register and later remove, and a wait handle for the
 * save prompt. Export paths come from GetTempName, and WaitFileExist and WaitForUnlock then poll
 * until the tool's output exists and can be read, for at most ImageJCaller.ImageJTimeout seconds.
 * AskUserForSave blocks the calling thread until OnAnswered, invoked through the posted
 * UserInformation, stores the choice and signals the handle. The pixel-type helpers classify a
 * document's PixelType and pick a smaller type for conversion, throwing for any type they do not
 * list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.ImageJPlugin;
using CyriTix;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Reflection;


namespace Zenlelio.Micro.Extensions.ImageJ
{
    /// <summary>
    /// All members are static, so the temp list, the name counter and the stored answer are shared
    /// by every caller in the process.
    /// </summary>
    public static class ImageJUtils
    {
        /// <summary>
        /// Copies the given names into a new list in the same order; a null array makes the foreach
        /// throw NullReferenceException.
        /// </summary>
        public static List<string> MakeList(params string[] filename)
        {
            var result = new List<string>();
            foreach (var n in filename)
                result.Add(n);
            return result;
        }

        /// <summary>
        ///     Detects generated files in the specified location and adds them to the list of temporary files
        ///     for removal after importing.
        /// </summary>
        /// <param name="filename">Path to the file, wildcards will be added for source detection</param>
        /// <returns>list of generated files and directories in a folder</returns>
        public static List<string> DetectGeneratedFiles(string filename)
        {
            var generatedFiles = new List<String>();
            var dir = Path.GetDirectoryName(filename);
            var name = Path.GetFileNameWithoutExtension(filename);

            // The pattern is the bare name plus '*', so for 'dir\Cells.tif' it matches 'Cells.tif'
            // itself, 'Cells_1.tif', 'Cells.csv' and also 'Cellsxyz.txt'; all matching files are
            // listed before any matching folders.
            foreach (var f in Directory.EnumerateFiles(dir, name + "*"))
                generatedFiles.Add(f);

            foreach (var d in Directory.EnumerateDirectories(dir, name + "*"))
                generatedFiles.Add(d);
            return generatedFiles;
        }

        /// <summary>
        /// Only an existing path is opened; a missing file raises FileNotFoundException, without a
        /// message or path, before any ImageDocument is created.
        /// </summary>
        internal static ImageDocument LoadImage(string fileName)
        {
            var fileInfo = new FileInfo(fileName);
            if (fileInfo.Exists)
            {
                var doc = new ImageDocument();
                doc.Open(fileName);
                return doc;
            }
            throw new FileNotFoundException();
        }

        /// <summary>
        /// Duplicates are kept as separate entries in tempfiles.
        /// </summary>
        internal static void AddTmpFiles(IEnumerable<string> files)
        {
            foreach (var f in files)
                tempfiles.Add(f);
        }

        internal static void AddTmpFile(params string[] files)
        {
            tempfiles.AddRange(files);
        }

        /// <summary>
        ///     Cleans up all temporary files and directories recorded in the tempfiles collection.
        ///     This collection is user provided.
        /// </summary>
        internal static void CleanupTmpFiles()
        {
            var forDeletion = new List<string>();
            // Deleted files and paths that no longer exist are collected and removed from
            // tempfiles after the loop, because a List cannot change while it is enumerated; a
            // locked file stays registered so a later call can retry it.
            foreach (var file in tempfiles)
            {
                if (Directory.Exists(file))
                {
                    // ToList takes the listing before anything is deleted. Locked files are
                    // skipped, and Directory.Delete is recursive; if a locked file keeps the
                    // folder, it stays registered for a later call. A deleted folder is never
                    // added to forDeletion; on the next call it no longer exists, falls into the
                    // final else branch and is dropped then.
                    foreach (var f in Directory.EnumerateFiles(file).ToList())
                    {
                        if (FileNotLocked(f))
                            File.Delete(f);
                    }
                    try
                    {
                        Directory.Delete(file, true);
                    }
                    catch (IOException)
                    {
                    }
                }
                else if (File.Exists(file))
                {
                    if (!FileNotLocked(file))
                        continue;
                    File.Delete(file);
                    forDeletion.Add(file);
                }
                else
                    forDeletion.Add(file);
            }

            foreach (var f in forDeletion)
            {
                if (tempfiles.Contains(f))
                    tempfiles.Remove(f);
            }
        }

        /// <summary>
        ///     Cleans up the application temporary directory.
        /// </summary>
        internal static void CleanupTmpDir()
        {
            // Deletes every unlocked file anywhere under the temp folder; the File.Exists check
            // skips entries that are gone since the lazy enumeration started.
            var files = Directory.EnumerateFiles(GetTempDir(), "*", SearchOption.AllDirectories);

            foreach (var f in files)
            {
                if (!File.Exists(f))
                    continue;
                if (FileNotLocked(f))
                    File.Delete(f);
            }

            // Folders are listed recursively but deleted one at a time without recursion, so each
            // Delete needs its folder to be already empty; the deepest paths are deleted first.
            var directories = Directory.EnumerateDirectories(GetTempDir().ToUpperInvariant(), "*",
                SearchOption.AllDirectories).OrderByDescending(d => d.Length).ToList();
            foreach (var dir in directories)
            {
                Directory.Delete(dir);
            }
        }

        private static bool FileNotLocked(string fileName)
        {
            return !IsFileLocked(fileName);
        }

        /// <summary>
        ///     Check the availability of a file
        /// </summary>
        /// <see
        ///     cref="http://stackoverflow.com/questions/876473/is-there-a-way-to-check-if-a-file-is-in-use/20971057#20971057" />
        /// <param name="filename">Filename to check</param>
        /// <returns>Is file locked ?</returns>
        private static bool IsFileLocked(string filename)
        {
            // Opening for ReadWrite with FileShare.None fails with IOException while any other
            // handle is open, and that is taken as locked; FileNotFoundException is an
            // IOException, so a missing file also counts as locked. Other exceptions, such as
            // UnauthorizedAccessException, reach the caller. The stream is closed in finally, so
            // the probe itself holds no lock.
            FileStream source = null;
            try
            {
                source = new FileStream(
                    filename,
                    FileMode.Open,
                    FileAccess.ReadWrite,
                    FileShare.None
                    );
            }
            catch (IOException)
            {
                return true;
            }
            finally
            {
                if (source != null)
                    source.Close();
            }
            return false;
        }

        public static String GetTempDir()
        {
            // The folder is built once and cached in tempDir; later calls return the cached path
            // without checking that the folder still exists.
            if (string.IsNullOrWhiteSpace(tempDir))
            {
                var native = Path.GetTempPath();

                tempDir = Path.Combine(native, "ImageJExport");
                if (Directory.Exists(tempDir) == false)
                    Directory.CreateDirectory(tempDir);
            }
            return tempDir;
        }

        public static string GetTempName(string extension, DocumentBase doc)
        {
            // The document name without its extension becomes the base, so 'Sample.czi' with
            // '.tif' gives a path ending in 'Sample.tif' or 'Sample_N.tif'.
            return GetTempName(extension, Path.GetFileNameWithoutExtension(doc.Name));
        }

        /// <summary>
        ///     Generates a temporary file path in the application temp directory.
        /// </summary>
        /// <param name="extension">The ending of a file. ( only ".anything" )</param>
        /// <param name="basename">Optional parameter - name before extension</param>
        /// <returns>
        ///     A temporary filename in the application temporary directory. The name may consist of the optional basename
        ///     and a number to make the name unique.
        /// </returns>
        public static string GetTempName(string extension, string basename = null)
        {
            if (string.IsNullOrWhiteSpace(basename))
            {
                basename = "ZenTransferImage";
            }
            var name = basename;
            // The wildcard between name and extension makes any longer name count as taken: with
            // base 'Cells' and '.tif', an existing 'Cells_1.tif' already rejects 'Cells'.
            // fileCounter is static and never reset, so suffixes keep rising across calls and
            // bases; if it holds 3, the next tries are 'Cells_3', then 'Cells_4'.
            while (Directory.EnumerateFiles(GetTempDir(), name + "*" + extension).Any())
            {
                name = basename + "_" + fileCounter.ToString();
                fileCounter++;
            }
            return Path.Combine(GetTempDir(), name + extension);
        }

        /// <summary>
        ///     Used to check for files generated by imagej if those files where finished writing
        /// </summary>
        /// <see
        ///     cref="http://stackoverflow.com/questions/5275833/how-to-wait-until-a-file-is-not-locked-before-start-a-read-write-operation" />
        /// <param name="fileName">File to check for file lock</param>
        /// <returns>bool true if file is NOT readable</returns>
        internal static bool IsFileLockedForRead(string fileName)
        {
            var locked = false;
            try
            {
                // FileShare.Read lets other readers coexist but fails while a writer holds the
                // file; every exception counts, so a missing or inaccessible path also returns
                // true.
                using (var stream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                    stream.Close();
            }
            catch (Exception)
            {
                locked = true;
            }
            return locked;
        }

        internal static bool WaitFileExist(Action check, List<string> files)
        {
            // Works on a copy, so the caller's list is untouched; an empty list returns true at
            // once, without calling check. Returns false if any path is still missing after
            // ImageJCaller.ImageJTimeout seconds.
            var start = DateTime.UtcNow;
            var r = new List<string>();
            r.AddRange(files);
            while (r.Count > 0 && (DateTime.UtcNow - start).TotalSeconds < ImageJCaller.ImageJTimeout)
            {
                // check runs once per outer pass, before any path is tested.
                if (check != null)
                    check();
                // Each pass removes at most one present path and then breaks, because removing
                // from r inside its own foreach would make the next step throw. Every missing path
                // tested before a hit costs 100 ms, so a pass over three missing paths takes about
                // 300 ms.
                foreach (var f in r)
                {
                    if (Directory.Exists(f) || File.Exists(f))
                    {
                        r.Remove(f);
                        break;
                    }
                    Thread.Sleep(100);
                }
            }
            return r.Count == 0;
        }

        internal static bool WaitForUnlock(List<string> files, Action check = null)
        {
            // Uses the same copy and timeout scheme as WaitFileExist, but a file counts only once
            // it can be opened for shared read, while a directory counts as soon as it exists.
            var start = DateTime.UtcNow;
            var r = new List<string>();
            r.AddRange(files);
            while (r.Count > 0 && (DateTime.UtcNow - start).TotalSeconds < ImageJCaller.ImageJTimeout)
            {
                if (check != null)
                    check();
                foreach (var f in r)
                {
                    // A locked file adds a 100 ms pause; a path that does not exist yet is passed
                    // over with no pause, so until something appears the passes repeat back to
                    // back until the timeout.
                    if (File.Exists(f))
                    {
                        if (IsFileLockedForRead(f) == false)
                        {
                            r.Remove(f);
                            break;
                        }
                        Thread.Sleep(100);
                    }
                    else if (Directory.Exists(f))
                    {
                        r.Remove(f);
                        break;
                    }
                }
            }
            return r.Count == 0;
        }

        internal static bool FileLocked(string fileName)
        {
            // Stricter than IsFileLockedForRead: FileShare.None fails if any other handle, even a
            // reader, is open. Every failure sleeps 100 ms before returning true, which slows a
            // caller that polls in a loop.
            bool locked = false;
            try
            {
                using (var stream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.None))
                    stream.Close();
            }
            catch (Exception)
            {
                Thread.Sleep(100);
                locked = true;
            }
            return locked;
        }

        private static void OnAnswered(UserInformationAnswer answer)
        {
            // The choice is stored before Set, and userChoise is volatile, so the thread released
            // from WaitOne reads the new value.
            userChoise = answer.Choice;
            waitHandle.Set();
        }

        public static bool Is16BitRgb(ImageDocument imgDoc)
        {
            // True for Bgr48, Bgr96Float and both complex float types; false for Gray8, Gray16,
            // Gray32Float, Bgr24 and Bgra32; any other value throws.
            switch (imgDoc.PixelType)
            {
                case PixelType.Gray8:
                case PixelType.Gray16:
                case PixelType.Gray32Float:
                case PixelType.Bgr24:
                case PixelType.Bgra32:
                    return false;
                case PixelType.Bgr48:
                case PixelType.Bgr96Float:
                case PixelType.Gray64ComplexFloat:
                case PixelType.Bgr192ComplexFloat:
                    return true;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public static bool IsRgbOrFloat(ImageDocument imgDoc)
        {
            // False only for Gray8 and Gray16; every other listed type returns true, and unlisted
            // values throw.
            switch (imgDoc.PixelType)
            {
                case PixelType.Gray8:
                case PixelType.Gray16:
                    return false;
                case PixelType.Gray32Float:
                case PixelType.Bgr24:
                case PixelType.Bgr48:
                case PixelType.Bgr96Float:
                case PixelType.Bgra32:
                case PixelType.Gray64ComplexFloat:
                case PixelType.Bgr192ComplexFloat:
                    return true;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public static PixelType ConvertTargetPixelType(PixelType t)
        {
            PixelType result = t;

            // Bgr48 and Bgr192ComplexFloat become Bgr24, Bgr96Float becomes Bgra32, Gray32Float
            // and Gray64ComplexFloat become Gray16; all other types throw. Every type for which
            // Is16BitRgb returns true has a mapping, but IsRgbOrFloat also accepts Bgr24 and
            // Bgra32, which throw here.
            switch (result)
            {
                case PixelType.Bgr48:
                case PixelType.Bgr192ComplexFloat:
                    return PixelType.Bgr24;
                case PixelType.Bgr96Float:
                    return PixelType.Bgra32;
                case PixelType.Gray32Float:
                case PixelType.Gray64ComplexFloat:
                    return PixelType.Gray16;
                case PixelType.Gray8:
                case PixelType.Gray16:
                case PixelType.Bgr24:
                case PixelType.Bgra32:
                default:
                    throw new ArgumentOutOfRangeException(nameof(t));
            }
        }


        internal static string SaveImageForImageJ(ImageDocument imgDoc, string filename,
                                                  ImagejConversionStrategy strategy)
        {
            // An unmodified document returns its current FileName; a modified one goes through the
            // save prompt, which can return an empty string.
            if (imgDoc.IsModified)
                return AskUserForSave(imgDoc);
            return imgDoc.FileName;
        }

        public static string AskUserForSave(ImageDocument imgDoc)
        {
            var question = Localizer.Instance.GetStringFormat("DocumentContainerCollection_SaveChangesQuestion",
                "Do you want to save the changes you made to {0}?", imgDoc.Name);
            var titile = Localizer.Instance.GetString("DocumentContainerCollection_SaveChangesTitle", "Save changes");
            // Posts a Yes/No/Cancel prompt to the event log, then blocks this thread on
            // waitHandle; the AutoResetEvent resets itself when WaitOne returns.
            waitHandle.Reset();
            var info = new UserInformation(titile, question, OnAnswered, Yes, No, Cancel);
            LocalEventLog.Instance.Add(info);
            // Waits at most 3 * 60 * 1000 = 180000 ms, which is three minutes; without an answer
            // the result is empty, the same as a cancel.
            var ok = waitHandle.WaitOne(3 * 60 * 1000);

            if (!ok) // if eventhandler wont call
                return String.Empty;
            // Choice 0 saves the document in place and then returns its FileName, 1 returns
            // FileName without saving, -1 and 2 return an empty string, and any other value
            // throws.
            switch (userChoise)
            {
                case 0:
                    imgDoc.Save();
                    return imgDoc.FileName;
                case 1:
                    return imgDoc.FileName;
                case -1:
                case 2:
                    return String.Empty; // cancel
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private static string SaveAsBioFormat(ImageDocument imgDoc, [NotNull] string filename)
        {
            try
            {
                var exportFunction = new OmeTiffExport();
                exportFunction.Input = imgDoc;

                var settings = exportFunction.OmeTiffExportSettings;
                // BigTIFF uses 64-bit offsets, so the export is not held to the 4 GB limit of
                // classic TIFF.
                settings.UseBIGTiffFormat = true;
                settings.DestinationFolder = Path.GetDirectoryName(filename);
                string prefix;

                // A name ending in '.ome.tiff' loses exactly those 9 characters, so
                // 'dir\img.ome.tiff' gives the prefix 'dir\img'; otherwise only the last extension
                // is dropped, so 'dir\img.czi' also gives 'dir\img'. Either way the result is the
                // prefix plus '.ome.tiff'.
                if (filename.EndsWith(".ome.tiff"))
                {
                    prefix = filename.Substring(0, filename.Length - 9);
                }
                else
                {
                    prefix = Path.Combine(Path.GetDirectoryName(filename), Path.GetFileNameWithoutExtension(filename));
                }

                settings.Prefix = prefix;
                exportFunction.Execute();
                ProcessingExceptionHelper.ThrowIfFaulted(typeof(ImageJUtils), exportFunction);

                return prefix + ".ome.tiff";
            }
            catch (Exception e)
            {
                // Any failure, including one raised by ThrowIfFaulted, is wrapped in
                // InvalidDataException with a localized message and the original exception as the
                // inner one.
                var msg = Localizer.Instance.GetString("OmeroDoesNotLoveMe", "Omero Export has failed.");
                throw new InvalidDataException(msg, e);
            }
        }

        /// <summary>
        /// Button captions are read from the localizer once, when the class is first used, and
        /// passed to UserInformation in Yes, No, Cancel order.
        /// </summary>
        private static readonly string Yes = Localizer.Instance.GetString("WindowButtonsControl_Yes", "Yes");
        private static readonly string No = Localizer.Instance.GetString("WindowButtonsControl_No", "No");
        private static readonly string Cancel = Localizer.Instance.GetString("WindowButtonsControl_Cancel", "Cancel");

        /// <summary>
        /// A single shared instance whose properties can be set, so a change made through it is
        /// seen by every user of DefaultSaveOptions.
        /// </summary>
        public static readonly ImageSavingOptions DefaultSaveOptions = new ImageSavingOptions()
        {
            Quality = 100,
            CompressionMode = SaveCompressionMode.Uncompressed,
            RememberFileName = false,
            ReportProgress = true,
            ConvertTo8Bit = true,
            AddXmlMetadata = true,
            BurnInAnnotations = false,
            ApplyDisplayMappings = false
        };

        /// <summary>
        /// Differs from DefaultSaveOptions only in BurnInAnnotations and ApplyDisplayMappings,
        /// which are both turned on here.
        /// </summary>
        public static readonly ImageSavingOptions BurnInSaveOptions = new ImageSavingOptions()
        {
            Quality = 100,
            CompressionMode = SaveCompressionMode.Uncompressed,
            RememberFileName = false,
            ReportProgress = true,
            ConvertTo8Bit = true,
            AddXmlMetadata = true,
            BurnInAnnotations = true,
            ApplyDisplayMappings = true
        };

        private static volatile int userChoise;
        /// <summary>
        /// Null until the first GetTempDir call.
        /// </summary>
        private static string tempDir;
        /// <summary>
        /// Starts at 1, only grows and is shared by every GetTempName call.
        /// </summary>
        private static int fileCounter = 1;
        /// <summary>
        /// Starts unsignaled; OnAnswered signals it once per answer.
        /// </summary>
        private static readonly EventWaitHandle waitHandle = new AutoResetEvent(false);
        /// <summary>
        /// Filled by AddTmpFile and AddTmpFiles and pruned by CleanupTmpFiles.
        /// </summary>
        private static readonly List<string> tempfiles = new List<string>();
    }
}

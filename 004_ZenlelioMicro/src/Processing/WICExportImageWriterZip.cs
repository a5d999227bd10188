/*
 * Extends the WIC image writer so that, when the aspects passed at initialization hold a true
 * "CreateZIPArchive" flag, written images are moved into a ZIP archive. Each image is added right
 * after it is written and its original file is deleted. At finish, the per-file metadata file and
 * the metadata XML named by the naming generator are added the same way. Dispose closes the
 * archive, so finishing must come first for those files to be archived.
 */
namespace Zenlelio.Micro.Processing
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using System.Windows.Media.Imaging;
    using Zenlelio.Micro;
    using CyriTix;
    using Zenlelio.Micro.Diagnostics;

    /// <summary>
    /// Base class for WIC image writers that can pack the written files into a ZIP archive.
    /// </summary>
    internal class WICExportImageWriterZip<T> : WICExportImageWriter<T> where T : BitmapEncoder, new()
    {
        private IArchiver archiver;
        /// <summary>
        /// Set as soon as archiving is requested and never cleared, while archiver is nulled when
        /// creating the archive fails and on Dispose.
        /// </summary>
        private bool isArchiving;

        /// <summary>
        /// Initializes the writer and creates the ZIP archive if requested by the aspects
        /// </summary>
        protected override void InitializeCore(IExportWriterInitOptions initOptions, IDictionary<string, object> aspects)
        {
            base.InitializeCore(initOptions, aspects);
            if (aspects != null)
            {
                object aspectObject = null;
                // The value must be a boxed bool; a missing key or a value of any other type
                // leaves archiving off.
                if (aspects.TryGetValue("CreateZIPArchive", out aspectObject) && aspectObject is bool)
                {
                    if ((bool)aspectObject)
                    {
                        this.InitializeArchive(initOptions);
                    }
                }
            }
        }

        protected override void OnImageWritten(ExportWriterAddImageInfo addInfo, string fileFullPath)
        {
            if (this.archiver != null)
            {
                // Only the archive keeps the image afterwards.
                this.AddFileToArchive(fileFullPath, true /* delete original*/ );
            }
        }

        /// <summary>
        /// Must run while the archive is still open, that is, before Dispose closes it.
        /// </summary>
        protected override void FinishCore()
        {
            IExportNamingGenerator picNaming = this.InitOptions != null ? this.InitOptions.PicNaming : null;

            base.FinishCore();

            if (isArchiving)
            {
                this.AddXMLFiles(picNaming);
            }
        }

        /// <summary>
        /// IDisposable Function (cleanup resources)
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Base cleanup runs first, then the archive is closed.
            base.Dispose(disposing);

            if (disposing)
            {
                if (archiver != null)
                {
                    this.archiver.Close();
                    this.archiver = null;
                }
            }
        }

        /// <summary>
        /// Retries every 20 ms while File.Delete throws IOException, and rethrows once more than
        /// maxTimeToWait milliseconds have passed since the first attempt; with 900 ms that is
        /// about 45 attempts. Other exceptions, such as UnauthorizedAccessException, propagate on
        /// the first attempt. The int subtraction wraps together with Environment.TickCount, so the
        /// difference stays correct across the wrap.
        /// </summary>
        private static void TryToDeleteFile(string filename, int maxTimeToWait)
        {
            int tick0 = Environment.TickCount;
            while (true)
            {
                try
                {
                    // remove the file
                    File.Delete(filename);
                    break;
                }
                catch (IOException)
                {
                    // file deletion failed, try  again after cool down
                    int tick1 = Environment.TickCount;
                    int difftick = tick1 - tick0;

                    if (difftick > maxTimeToWait)
                    {
                        throw;
                    }

                    Thread.Sleep(20);
                }
            }
        }

        private void InitializeArchive(IExportWriterInitOptions initOptions)
        {
            this.isArchiving = true;

            this.archiver = new ZipArchiver();

            if (this.InitOptions != null && this.InitOptions.PicNaming != null)
            {
                string filenameForArchive = this.InitOptions.PicNaming.GetFilenameForArchive("zip");
                try
                {
                    this.archiver.CreateArchive(filenameForArchive, false);
                }
                catch (IOException ex)
                {
                    // The archiver is dropped and the error is rethrown as an export exception;
                    // the message and the third argument depend on whether a file with the archive
                    // name already exists.
                    this.archiver = null;
                    if (File.Exists(filenameForArchive))
                    {
                        throw new ExportImageWriterException("Cannot create ZIP-file.", ExportImageWriterException.Category.FileIO, true, ex)
                        { Data = { { "Filename", filenameForArchive }, { "DuringFileCreation", true } } };
                    }

                    throw new ExportImageWriterException("Error with writing", ExportImageWriterException.Category.FileIO, false, ex)
                    { Data = { { "Filename", filenameForArchive }, { "DuringFileCreation", true } } };
                }
            }
        }

        private void AddXMLFiles(IExportNamingGenerator picNaming)
        {
            // add these files last
            if (picNaming != null)
            {
                string filename = picNaming.GetFilenameForFileSpecificMetaInfo();

                // A file is archived only if the naming generator returns a name and that file
                // exists on disk.
                if (!string.IsNullOrEmpty(filename) && File.Exists(filename))
                {
                    this.AddFileToArchive(filename, true /* delete original*/);
                }

                // add metadata file (if any)
                filename = picNaming.GetFilenameForMetaDataXML();
                if (!string.IsNullOrEmpty(filename) && File.Exists(filename))
                {
                    this.AddFileToArchive(filename, true /* delete original*/);
                }
            }
        }

        private void AddFileToArchive(string fileName)
        {
            this.AddFileToArchive(fileName, false /*do not delete*/);
        }

        /// <summary>
        /// The original is deleted even when no archiver is set; a file still locked after 900 ms
        /// stays on disk without an error.
        /// </summary>
        private void AddFileToArchive(string fileName, bool deleteOriginal)
        {
            if (archiver != null)
            {
                archiver.AddFile(fileName);
            }

            if (deleteOriginal)
            {
                try
                {
                    TryToDeleteFile(fileName, 900);
                }
                catch (IOException)
                {
                    // Ignore
                }
            }
        }
    }
}

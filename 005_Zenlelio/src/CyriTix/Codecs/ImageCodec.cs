using System;
using System.IO;
using Zenlelio.Micro.Win32;
using Zenlelio.Micro;

namespace CyriTix.Codecs
{
    /// <summary>
    /// Defines the operations an image codec must support to open and save image data. Operations like
    /// Sub Sampling and Streaming can optionally be defined.
    /// </summary>
    public abstract class ImageCodec : IDisposable, IGetProgressInfo
    {
        private bool isDisposed;
        /// <summary>
        /// Holds the document weakly, so the codec never keeps it alive; the target can become null
        /// at any time once the document is released.
        /// </summary>
        private WeakReference imageDocumentReference = null;
        private string progressMessage;
        private double progressPercentComplete;
        private DateTime startTime;
        private CodecCapabilities capabilities;

        /// <summary>
        /// Occurs when an ImageDocument has been successfully opened.
        /// </summary>
        public event EventHandler<ImageDocumentOpenEventArgs> Opened;

        /// <summary>
        /// Gets a value indicating whether IsDisposed.
        /// </summary>
        public bool IsDisposed
        {
            get { return this.isDisposed; }
        }

        /// <summary>
        /// Gets or sets Capabilities.
        /// </summary>
        public CodecCapabilities Capabilities
        {
            get
            {
                return this.capabilities;
            }

            protected set
            {
                this.capabilities = value;
            }
        }

        /// <summary>
        /// Initializes a codec by telling the codec which document instance that will use the codec.
        /// </summary>
        public void AttachTo(ImageDocument imageDocument)
        {
            this.imageDocumentReference = new WeakReference(imageDocument);
        }

        /// <summary>
        /// Virtual function that can open an ImageDocument.
        /// </summary>
        /// <param name="fileName">The file to open.</param>
        /// <param name="options">The options that govern the open operation.</param>
        public void Open(string fileName, ImageOpeningOptions options)
        {
            OpenCore(fileName, options);
        }

        /// <summary>
        /// Virtual function that can save an ImageDocument.
        /// </summary>
        /// <param name="fileName">The file name to save to.</param>
        /// <param name="options">The options that govern the save operation.</param>
        public void Save(string fileName, ImageSavingOptions options)
        {
            this.startTime = DateTime.Now;
            // Progress starts at 0.1 instead of 0, and the empty message replaces any message left
            // over from a previous save.
            this.SetProgressInfo(0.1, String.Empty);

            if (options.ReportProgress)
            {
                Zenlelio.Micro.Interfaces.IJobManager jobMgr = ApplicationJobManager.Instance;

                // The codec itself is the progress source for the job, which reads it through
                // IGetProgressInfo while SaveCore runs.
                ProgressJob job = ProgressJob.Create(null, this, null);
                job.Name = ImageCodec.BuildJobName(fileName);
                jobMgr.Add(job);

                try
                {
                    SaveCore(fileName, options);
                }
                finally
                {
                    // The job is removed even when SaveCore throws, so a failed save never leaves
                    // a stale entry in the job manager.
                    jobMgr.Remove(job);
                }
            }
            else
            {
                SaveCore(fileName, options);
            }
        }

        /// <summary>
        /// Deletes the specified file.
        /// </summary>
        /// <param name="fileName">The file name to delete.</param>
        public void DeleteFile(string fileName)
        {
            this.DeleteFileCore(fileName, false);
        }

        /// <summary>
        /// Deletes the specified file.
        /// </summary>
        /// <param name="fileName">The file name to delete.</param>
        /// <param name="useRecycleBin">Specifies whether the file will be moved to the recycle bin instead
        /// of permanently deleted.</param>
        public void DeleteFile(string fileName, bool useRecycleBin)
        {
            this.DeleteFileCore(fileName, useRecycleBin);
        }

        /// <summary>
        /// Moves the specified file.
        /// </summary>
        /// <param name="oldFileName">The file name to move.</param>
        public void MoveFile(string oldFileName, string newFileName)
        {
            this.MoveFileCore(oldFileName, newFileName);
        }

        /// <summary>
        /// Virtual function that initializes a sub block item for subsampling, from either a file or a stream.
        /// </summary>
        /// <param name="subBlock">The sub block to be initialized.</param>
        /// <param name="codecParameters">Additional codec specific data that can be used to initialize
        /// the decoding of the sub block data.</param>
        public void InitializeSubBlockData(ImageSubBlock subBlock, object codecParameters, object decoderData)
        {
            this.InitializeSubBlockDataCore(subBlock, codecParameters, decoderData);
        }

        /// <summary>
        /// Virtual function that initializes a sub block item with meta data.
        /// </summary>
        /// <param name="subBlock">The sub block to be initialized.</param>
        /// <param name="codecParameters">Additional codec specific data that can be used to initialize
        /// the meta data.</param>
        public void InitializeSubBlockMetadata(ImageSubBlock subBlock, object codecParameters)
        {
            this.InitializeSubBlockMetadataCore(subBlock, codecParameters);
        }

        /// <summary>
        /// Deletes the codec's unmanaged resources. References to any open files, as well as the
        /// attached ImageDocument instance is removed.
        /// </summary>
        public void Close()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Deletes the codec's instance data, specified by the disposing parameter.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Obtains the progress state of an active Save operation.
        /// </summary>
        ProgressInfo IGetProgressInfo.GetProgressInfo()
        {
            return new ProgressInfo(this.progressPercentComplete, this.progressMessage, this.startTime);
        }

        /// <summary>
        /// Protected, virtual function that gets called from DeleteFile to provide the actual implementation.
        /// </summary>
        /// <param name="fileName">The file name to delete.</param>
        /// <param name="useRecycleBin">Specifies whether the file will be moved to the recycle bin instead
        /// of permanently deleted.</param>
        protected virtual void DeleteFileCore(string fileName, bool useRecycleBin)
        {
            if (useRecycleBin)
            {
                // NoConfirmation suppresses any shell prompt, and AllowUndo sends the file to the
                // recycle bin rather than deleting it permanently.
                ShellFileOperation op = new ShellFileOperation
                {
                    From = fileName,
                    FileOperation = FileOperation.Delete,
                    FileOperationFlags = FileOperationFlags.NoConfirmation | FileOperationFlags.AllowUndo
                };

                op.Execute();
            }
            else
            {
                File.Delete(fileName);
            }
        }

        /// <summary>
        /// Protected, virtual function that gets called from MoveFile to provide the actual implementation.
        /// </summary>
        protected virtual void MoveFileCore(string oldFileName, string newFileName)
        {
            // How come the File.Move() doesn't adjust the creation date on the new file ?
            DateTime dt = File.GetCreationTime(oldFileName);
            // The creation time is read before the move and written back afterward, so the moved
            // file keeps the original creation time.
            File.Move(oldFileName, newFileName);
            File.SetCreationTime(newFileName, dt);
        }

        /// <summary>
        /// Protected, abstract function that gets called from Open(...) to provide the codec implementation.
        /// </summary>
        /// <param name="fileName">The file to open.</param>
        /// <param name="options">The options that govern the open operation.</param>
        protected abstract void OpenCore(string fileName, ImageOpeningOptions options);

        /// <summary>
        /// Protected, abstract function that gets called from Save(...) to provide the codec implementation.
        /// </summary>
        /// <param name="fileName">The file to open.</param>
        /// <param name="options">The options that govern the open operation.</param>
        protected abstract void SaveCore(string fileName, ImageSavingOptions options);

        /// <summary>
        /// Protected, abstract function that gets called from InitializeSubBlockData(...) to provide
        /// an implementation.
        /// </summary>
        /// <param name="subBlock">The sub block to be initialized.</param>
        /// <param name="codecParameters">Additional codec specific data that can be used to initialize
        /// the decoding of the sub block data.</param>
        protected abstract void InitializeSubBlockDataCore(ImageSubBlock subBlock, object codecParameters, object decoderData);

        /// <summary>
        /// Protected, abstract function that gets called from InitializeSubBlockMetadata(...) to provide
        /// an implementation.
        /// </summary>
        /// <param name="subBlock">The sub block to be initialized.</param>
        /// <param name="codecParameters">Additional codec specific data that can be used to initialize
        /// the meta data.</param>
        protected abstract void InitializeSubBlockMetadataCore(ImageSubBlock subBlock, object codecParameters);

        /// <summary>
        /// Protected, abstract function that gets called from Close() to provide the codec implementation.
        /// </summary>
        protected abstract void DisposeCore(bool disposing);

        /// <summary>
        /// Protected function that the codec implementation can use to get a hold of the attached document.
        /// </summary>
        protected ImageDocument TryGetImageDocument()
        {
            // Returns null both when nothing was attached and when the attached document has been
            // collected.
            return ((this.imageDocumentReference != null) ? this.imageDocumentReference.Target as ImageDocument : null);
        }

        /// <summary>
        /// Protected function that the codec implementation can use to get a hold of the attached document.
        /// </summary>
        protected ImageDocument GetImageDocument()
        {
            ImageDocument document = this.TryGetImageDocument();
            if (document == null)
            {
                throw new ArgumentException("No image has been attached to this codec");
            }

            return document;
        }

        /// <summary>
        /// Protected function that the codec implementation can use to specify progress info obtained
        /// using the IGetProgressInfo interface.
        /// </summary>
        /// <param name="percentComplete">The progress percentage to date.</param>
        /// <param name="message">The progress message.</param>
        protected void SetProgressInfo(double percentComplete, string message)
        {
            // A null message keeps the previous message and updates only the percentage.
            if (message != null)
            {
                this.progressMessage = message;
            }

            this.progressPercentComplete = percentComplete;
        }

        /// <summary>
        /// Protected function that the codec implementations call to inform that an ImageDocument
        /// has been successfully opened.
        /// </summary>
        protected void OnOpened(ImageOpeningOptions options)
        {
            if (this.Opened != null)
            {
                this.Opened(this, new ImageDocumentOpenEventArgs(options));
            }
        }

        /// <summary>
        /// Deletes the codec's instance data, specified by the disposing parameter.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes disposal run only once, so repeated Close or Dispose calls are no-ops
            // and DisposeCore is never called twice.
            if (this.isDisposed == false)
            {
                this.DisposeCore(disposing);
                this.imageDocumentReference = null;
                this.isDisposed = true;

                if (disposing)
                {
                    GC.SuppressFinalize(this);
                }
            }
        }

        /// <summary>
        /// Builds the file name from the provided string.
        /// </summary>
        private static string BuildJobName(string fileName)
        {
            string jobName;

            if (fileName == null)
            {
                jobName = Localizer.Instance.GetString("ImageCodec_ProgressSaveNoFileName", "Saving image");
            }
            else
            {
                jobName = fileName;

                try
                {
                    // Path.GetFileName throws ArgumentException on invalid path characters in this
                    // framework; the full string is then used as the name.
                    jobName = Path.GetFileName(fileName);
                }
                catch (ArgumentException)
                {
                    // Okay; keep the assigned file name (fileName).
                }

                // Only one trailing tilde is removed, so "a.tif~" becomes "a.tif".
                if (jobName.EndsWith("~"))
                {
                    // Remove the trailing character of a temporary file name.
                    jobName = jobName.Substring(0, jobName.Length - 1);
                }

                jobName = String.Format(
                    Localizer.Instance.GetString("ImageCodec_ProgressSaveFileName", "Saving {0}"), jobName);
            }

            return jobName;
        }
    }
}

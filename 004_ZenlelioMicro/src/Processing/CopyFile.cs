/*
 * Copies the file behind a saved image document into a temporary subfolder of the imported-data
 * folder and opens the copy as the output document. PreExecuteOverride checks that the input is
 * saved and unmodified, that the destination name is free and that the output has no file. It then
 * creates an empty destination file and a CopyFileEx wrapper. ExecuteCore runs the native copy,
 * whose progress callback records a percentage and polls the function's cancellation state.
 * PostExecuteOverride drops the wrapper and, if no error was recorded, opens the copied file in
 * the output with a clone of the input's metadata.
 */
#region Using Directives

using System;
using System.IO;
using System.Runtime.InteropServices;
using CyriTix;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Win32;

#endregion Using Directives

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Thin wrapper around win32 <see cref="NativeMethods.CopyFileEx"/>.
    /// </summary>
    [Function( "CopyFile" )]
    [ImageProcessing( 1, 1, AffectedImageParts.Unspecified )]
    public class CopyFile
        : FunctionBase
    {
        /// <summary>
        /// An unencrypted destination is allowed, the copy is done without buffering.
        /// </summary>
        private const NativeMethods.CopyFileFlags CopyFileFlags =   NativeMethods.CopyFileFlags.AllowDecryptedDestination |
                                                                    NativeMethods.CopyFileFlags.NoBuffering;
        /// <summary>
        /// This folder lies below the imported-data folder and is not created here; if it is
        /// missing, File.Create in PreExecuteOverride throws DirectoryNotFoundException.
        /// </summary>
        private const string TempSubfolder = "temp";

        /// <summary>
        /// Represents a <see cref="string"/> to library <see cref="NativeMethods.CopyFileEx"/> and notification.
        /// </summary>
        [CanBeNull]
        private CopyFileEx copy;

        /// <summary>
        /// Error or no error.
        /// </summary>
        [LocalizedEnum]
        private enum Error : int
        {
            /// <summary>
            /// Each value selects the localized message that GetMessage returns for one of the
            /// precondition failures.
            /// </summary>
            InputNotSaved = 0,
            OutputFileExists = 1,
            OutputDocumentHasFileInfo = 2,
        }

        /// <summary>
        /// Gets or sets the input image.
        /// </summary>
        [FunctionProperty( FunctionPropertyCategories.PrimaryInputImage )]
        public ImageDocument Input
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the output image.
        /// </summary>
        [FunctionProperty( FunctionPropertyCategories.PrimaryOutputImage )]
        public ImageDocument Output
        {
            get; set;
        }

        /// <inheritdoc />
        public override ProgressInfo GetProgressInfo()
        {
            // The field is copied to a local because PostExecuteOverride sets it to null, possibly
            // while progress is being polled.
            var copyFile = copy;

            if ( copyFile != null )
            {
                ProgressPercentage = copyFile.GetProgress();
            }

            return base.GetProgressInfo();
        }

        /// <inheritdoc />
        protected override void PreExecuteOverride()
        {
            if ( Input is null )
            {
                throw ProcessingExceptionHelper.MissingInput( Name );
            }

            if ( Output is null )
            {
                throw ProcessingExceptionHelper.MissingOutput( Name );
            }

            // Check that the input document has been saved.
            if ( ( Input.FileInfo == null ) || Input.IsDataModified )
            {
                // The copy is taken from the file on disk, so a document without a file, or with
                // unsaved changes, would not be reproduced by it.
                throw new ImageProcessingInputException( 0, Name, GetMessage( Error.InputNotSaved ) );
            }

            string destination = BuildOutputFilename();
            // A directory with the destination name blocks the copy as well as a file does.
            if ( File.Exists( destination ) || Directory.Exists( destination ) )
            {
                throw new ImageProcessingOutputException( 0, Name, GetMessage( Error.OutputFileExists ) );
            }

            // The output must be a fresh document, because PostExecuteOverride opens the copy into
            // it.
            if ( Output.FileInfo != null )
            {
                throw new ImageProcessingOutputException( 0, Name, GetMessage( Error.OutputDocumentHasFileInfo ) );
            }

            // Prepare output file
            File.Create( destination ).Dispose();
            // The empty file created just before reserves the name, so a later run with the same
            // output name fails the existence check. No fail-if-exists flag is passed, so the
            // native copy writes over the empty file. The cancel predicate reads
            // CancellationPending each time the copy reports progress.
            copy = new CopyFileEx( Input.FileInfo.FullName, destination, () => CancellationPending );
        }

        /// <inheritdoc />
        protected override void ExecuteCore()
        {
            try
            {
                // Any failure, including the one raised for a cancelled copy, is rethrown as an
                // ImageProcessingException that carries the original message and exception.
                copy.Execute();
            }
            catch ( Exception ex )
            {
                throw new ImageProcessingException( Name, ex.Message, ex );
            }
        }

        /// <inheritdoc />
        protected override void PostExecuteOverride()
        {
            CopyFileEx copy = this.copy;

            // The field is cleared whether or not the run succeeded, so later progress queries
            // fall back to the base info.
            this.copy = null;

            if ( copy != null
                && LastError is null )
            {
                ImageDocument document = Output;

                // The output is opened on the copied path and marked as a temporary file. Its
                // metadata is flagged as modified because it is replaced by the input's clone
                // after opening.
                document.Open( copy.Output);
                document.SetMetadata( Input.Metadata.Clone() );
                document.IsTempFile = true;
                document.IsMetadataModified = true;
            }
        }
        /// <summary>
        /// Builds the output filename.
        /// </summary>
        /// <returns>A <see cref="string"/> that represents the output filename.</returns>
        private string BuildOutputFilename()
        {
            // Only the output's name and the input's extension form the file name. For example,
            // input cells.tif and output Copy1 give temp\Copy1.tif under the imported-data folder,
            // so two outputs with the same name collide.
            string extension = System.IO.Path.GetExtension( Input.FileInfo.Name );

            // Build new, and securely temporary file name using userdata folder (which should exist)
            string destination = Path.Combine( ApplicationEnvironment.Instance.GetFolderPath( SpecialFolder.ImportedData ),
                                               TempSubfolder, Output.Name + extension );
            return destination;
        }
        /// <summary>
        /// Gets the message from an error.
        /// </summary>
        /// <param name="error">The error.</param>
        /// <returns>Returns the current error message.</returns>
        private static string GetMessage(CopyFile.Error error)
        {
            return error.ToLocalizedString();
        }

        /// <summary>
        /// Provides an extended version of the <see cref="System.IO.File.Copy(string, string, bool)" /> routine.
        /// </summary>
        sealed private class CopyFileEx
        {
            /// <summary>
            /// Represents the input file.
            /// </summary>
            private readonly string input;

            /// <summary>
            /// Represents the output file.
            /// </summary>
            private readonly string output;

            /// <summary>
            /// Represents the condtion for cancel.
            /// </summary>
            private readonly Func<bool> isCanceled;

            /// <summary>
            /// Options which indicate whether the copy operation has been canceled.
            /// <para>Value is set within handler <see cref="CopyProgressHandler(long, long, long, long, uint, NativeMethods.CopyProgressCallbackReason, IntPtr, IntPtr, IntPtr)"/>.</para>
            /// </summary>
            private bool canceled;
            /// <summary>
            /// Gets or sets the value of a copy operation.
            /// </summary>
            /// <value>A <see cref="int"/> containing the progress within 0..100.</value>
            private int ProgressPercentage
            {
                get; set;
            }


            /// <summary>
            /// Initializes a new instance of the <see cref="CopyFileEx"/> sealed class.
            /// </summary>
            /// <param name="input">The fully qualified(!) input file name.</param>
            /// <param name="output">The fully qualified(!) output file name.</param>
            /// <param name="isCanceled">An predicate to indicate if the execution ist canceled.</param>
            public CopyFileEx( string input, string output, Func<bool> isCanceled )
            {
                this.input = input;
                this.output = output;
                this.isCanceled = isCanceled;
            }

            /// <summary>
            /// Gets the output.
            /// </summary>
            /// <value>The output.</value>
            public string Output
            {
                get
                {
                    return this.output;
                }
            }

            /// <summary>
            /// Gets the input.
            /// </summary>
            /// <value>The input.</value>
            [PublicAPI]
            public string Input
            {
                get
                {
                    return this.input;
                }
            }

            /// <summary>
            /// A function, which is safe to get the progress within multi threads.
            /// </summary>
            public int GetProgress()
            {
                // The percentage is an int written by the copy callback; int reads are atomic, so
                // a polling thread sees a whole earlier or later value.
                return this.ProgressPercentage;
            }

            /// <summary>
            /// Starts a copy operation.
            /// </summary>
            public void Execute()
            {
                var fileSource = Input;
                // The call blocks until the copy finishes, fails or is cancelled. The canceled
                // field is passed by reference so the native copy sees the flag the callback sets,
                // while the callback also returns Cancel.
                var copySuccess = NativeMethods.CopyFileEx( fileSource, Output,
                    new NativeMethods.CopyProgressRoutine( CopyProgressHandler ), IntPtr.Zero, ref this.canceled,
                    CopyFile.CopyFileFlags );

                // A return value of FALSE indicates an error.To get extended error information, call GetLastError.
                if ( !copySuccess )
                {
                    // A cancelled copy also returns false, so cancellation arrives here as an
                    // exception built from the last Win32 error.
                    var error = Marshal.GetHRForLastWin32Error();
                    Marshal.ThrowExceptionForHR( error );
                }
            }

            /// <summary>
            /// Returns a <see cref="string" /> that represents this instance.
            /// </summary>
            /// <returns>A <see cref="string" /> that represents this instance.</returns>
            public override string ToString()
            {
                return "CopyFile: " + this.input + " -> " + this.output;
            }

            /// <summary>
            /// An application-defined callback that a copy operation calls after copying each portion of a file.
            /// </summary>
            /// <param name="total">The total file size, in bytes.</param>
            /// <param name="transferred">Total number of bytes transferred from the source file to the destination file
            /// since the copy operation began.</param>
            /// <param name="streamSize">The total number of bytes in the current stream.</param>
            /// <param name="StreamByteTrans">Total number of bytes in the current stream that have been transferred from the source
            /// file to the destination file since the copy operation began.</param>
            /// <param name="dwStreamNumber">The current stream. This is 1 for the main data stream.</param>
            /// <param name="reason">The reason this routine was called.</param>
            /// <param name="hSourceFile">A handle to the source file.</param>
            /// <param name="hDestinationFile">A handle to the destination file.</param>
            /// <param name="lpData">The argument passed to CopyFileEx by the caller.</param>
            /// <returns>A <see cref="NativeMethods.CopyProgressResult"/>.</returns>
            private NativeMethods.CopyProgressResult CopyProgressHandler( long total, long transferred, long streamSize,
                long StreamByteTrans, uint dwStreamNumber, NativeMethods.CopyProgressCallbackReason reason,
                IntPtr hSourceFile, IntPtr hDestinationFile, IntPtr lpData )
            {
                // Example: 250 of 1000 bytes transferred gives 25. The multiplication is done in
                // long, so large files do not overflow before the division.
                this.ProgressPercentage = (int)( transferred * 100 / total );

                // The predicate is checked on every callback, so cancellation takes effect at the
                // next copied portion.
                if ( this.isCanceled() )
                {
                    this.canceled = true;
                    return NativeMethods.CopyProgressResult.Cancel;
                }

                return NativeMethods.CopyProgressResult.Continue;
            }
        }
    }
}

/*
 * Wraps the external encoder process. Start builds a command line that reads yuv4mpeg data from
 * the given pipe and writes the destination file, then launches the executable without a window.
 * WaitForExit lets the owner wait for the encoder to finish, and Dispose releases the process
 * object. FfmpegProcessOptions carries the paths and switches that BuildCmdLine reads.
 */
namespace Zenlelio.Micro.Processing
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Text;

    using Zenlelio.Micro.Utilities;

    internal class FfmpegProcess : IDisposable
    {
        private FfmpegProcessOptions processOptions;

        /// <summary>
        /// Null until Start succeeds, and WaitForExit throws while it is null.
        /// </summary>
        private System.Diagnostics.Process process;

        public FfmpegProcess(FfmpegProcessOptions processOptions)
        {
            this.processOptions = processOptions;
        }

        ~FfmpegProcess()
        {
            Dispose(false);
        }

        public void Start()
        {
            var cmdLine = this.BuildCmdLine();
            var startInfo = new System.Diagnostics.ProcessStartInfo
            {
                FileName = this.processOptions.FfmpegFileName,
                Arguments = cmdLine,
                UseShellExecute = false, // make sure this is false, otherwise you can't redirect the standard streams    
                CreateNoWindow = true // no new window
            };
            System.Diagnostics.Process p = new System.Diagnostics.Process { StartInfo = startInfo };
            // Process.Start throws if the executable cannot be launched, and the field then stays
            // null.
            p.Start();
            this.process = p;
        }

        public bool WaitForExit(int timeout)
        {
            if (this.process == null)
            {
                throw new InvalidOperationException("Process has not been started");
            }
            // A negative timeout waits without limit and reports true. Otherwise the timeout is in
            // milliseconds, and the result is false if the process is still running.
            if (timeout < 0)
            {
                this.process.WaitForExit();
                return true;
            }
            return this.process.WaitForExit(timeout);
        }

        /// <summary>
        /// Same as Dispose: the process object is released without waiting.
        /// </summary>
        public void Close()
        {
            this.Dispose();
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
        protected virtual void Dispose(bool disposing)
        {
            // Disposing the Process object releases its handle only; a still-running encoder keeps
            // running.
            if (disposing && this.process != null)
            {
                this.process.Dispose();
            }
        }

        private string BuildCmdLine()
        {
            StringBuilder cmdLine = new StringBuilder();
            // Puts the overwrite switch first, then input format and log level, the pipe as input,
            // the encoding options and finally the quoted destination. With empty options, pipe P
            // and destination out.mov the result is -n -f yuv4mpegpipe -loglevel debug  -i P
            // "out.mov". Only the destination is quoted, and the options follow the input so they
            // apply to the output.
            cmdLine.AppendFormat(
                "{3} -f yuv4mpegpipe -loglevel debug " +
                " -i {0} " +
                "{2} " +
                "\"{1}\"", 
                this.processOptions.PipeName, 
                this.processOptions.DestinationFileName,
                this.processOptions.EncodingOptions ?? string.Empty,
                this.processOptions.OverWriteExistingFile ? "-y" : "-n");
            return cmdLine.ToString();
        }

        /// <summary>
        /// Stores a reference to the uses FfmpegFileName and PipeFileName (etc.)
        /// </summary>
        public struct FfmpegProcessOptions
        {
            private string ffmpegFileName;

            private string pipeName;

            private string destinationFileName;

            private string ffmpegEncodingOptions;

            private bool overWriteExistingFile;

            /// <summary>
            /// The parameter order differs from the field order: the encoding options come before
            /// the destination file name.
            /// </summary>
            public FfmpegProcessOptions(string ffmpegFileName, string pipeName, string ffmpegEncodingOptions, string destinationFileName, bool overWrite)
            {
                this.ffmpegFileName = ffmpegFileName;
                this.pipeName = pipeName;
                this.destinationFileName = destinationFileName;
                this.ffmpegEncodingOptions = ffmpegEncodingOptions;
                this.overWriteExistingFile = overWrite;
            }

            /// <summary>
            /// True when the executable, pipe and destination are all non-blank; the encoding
            /// options and the overwrite flag are not checked. A default-constructed value is never
            /// valid.
            /// </summary>
            public bool IsValid
            {
                get
                {
                    if (string.IsNullOrWhiteSpace(this.ffmpegFileName) ||
                        string.IsNullOrWhiteSpace(this.pipeName) ||
                        string.IsNullOrWhiteSpace(this.destinationFileName))
                    {
                        return false;
                    }
                    return true;
                }
            }

            public string FfmpegFileName
            {
                get
                {
                    return this.ffmpegFileName;
                }
            }

            public string PipeName
            {
                get
                {
                    return this.pipeName;
                }
            }

            public string EncodingOptions
            {
                get
                {
                    return this.ffmpegEncodingOptions;
                }
            }

            public bool OverWriteExistingFile
            {
                get
                {
                    return this.overWriteExistingFile;
                }
            }

            public string DestinationFileName
            {
                get
                {
                    return this.destinationFileName;
                }
            }
        }
    }
}

/*
 * The named pipe through which the movie frames reach the external encoder: a yuv4mpeg stream (the
 * encoder is started with -f yuv4mpegpipe and this pipe as input). Initialize creates the pipe and
 * remembers the frame size and rate, WaitForConnection waits until the encoder has opened it and
 * then writes the stream header, and each AddFrame writes one FRAME header followed by the planar
 * 4:2:0 buffer (Y, then U, then V).
 */
namespace Zenlelio.Micro.Processing
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.IO.Pipes;
    using System.Text;

    internal sealed class FfmpegDataPipe : IDisposable
    {
        private static readonly byte[] FrameHeader = Encoding.ASCII.GetBytes("FRAME\n");

        private NamedPipeServerStream pipe;
        private string pipeName;
        private string streamHeader;

        /// <summary>
        /// The name the encoder opens the pipe by.
        /// </summary>
        public string PipeFileName
        {
            get { return @"\\.\pipe\" + this.pipeName; }
        }

        /// <summary>
        /// Creates the pipe for frames of width x height pixels at numerator/denominator frames per second.
        /// </summary>
        public void Initialize(int width, int height, int frameRateNumerator, int frameRateDenominator)
        {
            this.pipeName = "ZenMovie_" + Guid.NewGuid().ToString("N");
            this.streamHeader = string.Format(
                CultureInfo.InvariantCulture,
                "YUV4MPEG2 W{0} H{1} F{2}:{3} Ip A1:1 C420jpeg\n",
                width,
                height,
                frameRateNumerator,
                frameRateDenominator);
            this.pipe = new NamedPipeServerStream(this.pipeName, PipeDirection.Out, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        }

        /// <summary>
        /// Waits until the encoder has opened the pipe and sends it the stream header.
        /// </summary>
        /// <exception cref="IOException">The encoder did not open the pipe within the time.</exception>
        public void WaitForConnection(int timeoutMilliseconds)
        {
            IAsyncResult connecting = this.pipe.BeginWaitForConnection(null, null);
            if (!connecting.AsyncWaitHandle.WaitOne(timeoutMilliseconds))
            {
                throw new IOException("The movie encoder did not open the frame pipe.");
            }

            this.pipe.EndWaitForConnection(connecting);
            byte[] header = Encoding.ASCII.GetBytes(this.streamHeader);
            this.pipe.Write(header, 0, header.Length);
        }

        /// <summary>
        /// Sends one frame: the planar 4:2:0 buffer.
        /// </summary>
        public void AddFrame(byte[] frameBuffer)
        {
            this.pipe.Write(FrameHeader, 0, FrameHeader.Length);
            this.pipe.Write(frameBuffer, 0, frameBuffer.Length);
        }

        /// <summary>
        /// Closes the pipe, which ends the encoder's input.
        /// </summary>
        public void Dispose()
        {
            if (this.pipe != null)
            {
                this.pipe.Dispose();
                this.pipe = null;
            }
        }
    }
}

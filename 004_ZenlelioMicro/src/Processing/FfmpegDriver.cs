/*
 * Drives one encoding run: it finds the encoder executable next to the running program and starts
 * it reading a yuv4mpeg stream from a pipe. It then converts each BGR frame into a reused planar
 * 4:2:0 buffer and writes that buffer to the pipe. Initialize must come first: it checks the
 * destination, derives a reduced frame-rate fraction, starts the process and waits for the pipe to
 * connect, and only then stores the pipe, process and buffers. AddFrame and ReAddLastFrame share
 * the one converted buffer, and a frame counter drives the gap arithmetic in GetStreamInfo. Close
 * releases the pipe, waits for the process and disposes the rest.
 */
namespace Zenlelio.Micro.Processing
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Windows;
    using System.Windows.Media.Imaging;

    using Zenlelio.Micro.Interfaces;
    using Zenlelio.Micro.Processing.Ipp;
    using Zenlelio.Micro.Utilities;

    /// <summary>
    /// The instance owns the pipe and the encoder process between Initialize and Close. The
    /// finalizer only calls Dispose(false), which releases nothing, so callers must call Close or
    /// Dispose.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    internal class FfmpegDriver : IDisposable
    {
        /// <summary>
        /// Counts every frame written to the pipe, repeats included. Initialize resets it, and
        /// GetStreamInfo and ReAddLastFrame read it.
        /// </summary>
        private Statistics statistics = new Statistics();

        /// <summary>
        /// Full path of the encoder executable. It stays null until DetermineFfmpegPath finds a
        /// file, and once set it is never searched for again.
        /// </summary>
        private string fileNameFfmpeg;

        /// <summary>
        /// Non-null only between a successful Initialize and Close, and CheckIfInitialized uses it
        /// as the initialized flag.
        /// </summary>
        private FfmpegDataPipe dataPipe;

        private FfmpegProcess process;

        private MovieWriterInitOptions movieWriterInitOptions;

        /// <summary>
        /// Created in Initialize with the even dimensions. Its YV12 buffer keeps the last converted
        /// frame, so ReAddLastFrame can resend it.
        /// </summary>
        private BitmapBuffers bitmapBuffers;

        ~FfmpegDriver()
        {
            Dispose(false);
        }

        public string FileNameFfmpeg
        {
            get
            {
                return this.fileNameFfmpeg;
            }

            private set
            {
                this.fileNameFfmpeg = value;
            }
        }

        private static string FfmpegExecutableName
        {
            get
            {
                return "ffmpeg.exe";
            }
        }

        private static string[] AlternativeFfmpegExecutableNames
        {
            get
            {
                // This executable is delivered with FFdshow and finds the filter graph. 
                return new[] { "winffmpeg.exe" };
            }
        }

        private bool HasValidFfmpegFileName
        {
            get
            {
                return !string.IsNullOrWhiteSpace(FileNameFfmpeg);
            }
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        private int ConsolidatedWidth
        {
            get
            {
                // Clearing the lowest bit rounds down to an even width, e.g. 641 becomes 640,
                // because 4:2:0 chroma planes are half the width. The result matches
                // CalcConsolidatedWidth, which sizes the pipe.
                return this.movieWriterInitOptions.Width & ~0x1;
            }
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        private int ConsolidatedHeight
        {
            get
            {
                // Same rounding for the height, e.g. 481 becomes 480, since chroma is also halved
                // vertically.
                return this.movieWriterInitOptions.Height & ~0x1;
            }
        }

        /// <summary>
        /// Throws ExportImageWriterException when no encoder executable is found or when the
        /// destination exists and overwriting is off. Both checks run before any pipe or process is
        /// created.
        /// </summary>
        public void Initialize(MovieWriterInitOptions movieWriterInitOptions, string ffmpegEncodingOptions)
        {
            this.EnsureFileNameFfmpeg();
            if (!this.HasValidFfmpegFileName)
            {
                throw new ExportImageWriterException(
                    "The executable required for encoding the movie (\"ffmpeg.exe\") was not found.",
                    ExportImageWriterException.Category.MissingComponent,
                    false)
                {
                    Data =
                    {
                        { "MissingComponent", FfmpegExecutableName }
                    }
                };
            }

            CheckForFileExists(movieWriterInitOptions);

            FfmpegDataPipe newDataPipe = new FfmpegDataPipe();
            int frameRateNumerator;
            int frameRateDenumerator;
            // The out arguments are passed in the opposite order to the parameter names. The local
            // numerator therefore receives the reduced 90000 and the local denumerator the reduced
            // frame duration, so FrameDuration 3000 gives 30/1.
            CalcFrameRateRational(movieWriterInitOptions.FrameDuration, out frameRateDenumerator, out frameRateNumerator);
            // The pipe is sized with the even dimensions, matching the buffers built below.
            newDataPipe.Initialize(
                CalcConsolidatedWidth(movieWriterInitOptions.Width),
                CalcConsolidatedHeight(movieWriterInitOptions.Height),
                frameRateNumerator,
                frameRateDenumerator);

            FfmpegProcess newProcess =
                new FfmpegProcess(new FfmpegProcess.FfmpegProcessOptions(
                    this.FileNameFfmpeg,
                    newDataPipe.PipeFileName,
                    ffmpegEncodingOptions,
                    movieWriterInitOptions.FileName,
                    movieWriterInitOptions.OverwriteExistingFile));
            // The encoder is started before the connection wait, because it opens the pipe named
            // in its -i argument.
            try
            {
                newProcess.Start();
                newDataPipe.WaitForConnection(10000);
            }
            catch
            {
                newDataPipe.Dispose();
                newProcess.Dispose();
                throw;
            }

            // Fields are assigned only after the process start and the connection wait have
            // returned, so an earlier throw leaves them as they were.
            this.dataPipe = newDataPipe;
            this.process = newProcess;
            this.movieWriterInitOptions = movieWriterInitOptions;
            this.bitmapBuffers = new BitmapBuffers(this.ConsolidatedWidth, this.ConsolidatedHeight);
            // Resetting the counter restarts the stream time at zero for GetStreamInfo.
            this.statistics.Clear();
        }

        /// <summary>
        /// Converts the frame into the shared YV12 buffer and writes that buffer. An IOException
        /// from the pipe is rethrown as an ExportImageWriterException of category InputOutput.
        /// </summary>
        public void AddFrame(BitmapSource src)
        {
            this.CheckIfInitialized();
            this.ConvertBitmapSourceToYv12(src);
            try
            {
                this.dataPipe.AddFrame(this.bitmapBuffers.BufferYv12Buffer);
            }
            catch (IOException)
            {
                throw new ExportImageWriterException(
                    "There was an error adding frames to the movie.",
                    ExportImageWriterException.Category.FileIO,
                    false);
            }

            // Counted only after a successful write, so a failed write does not advance the stream
            // time.
            this.statistics.IncNumberOfFramesAdded();
        }

        /// <summary>
        /// Resends the buffer that still holds the last converted frame. Zero or negative counts
        /// return at once, and any positive count before a first frame throws. An IOException from
        /// the pipe is not wrapped here.
        /// </summary>
        public void ReAddLastFrame(int howManyTimes)
        {
            if (howManyTimes <= 0)
            {
                return;
            }
            if (this.statistics.NumberOfFramesAdded == 0)
            {
                throw new InvalidOperationException("No frame has yet been added.");
            }
            for (int i = 0; i < howManyTimes; ++i)
            {
                this.dataPipe.AddFrame(this.bitmapBuffers.BufferYv12Buffer);
                this.statistics.IncNumberOfFramesAdded();
            }
        }

        /// <summary>
        /// Calculate some stream info.
        /// </summary>
        /// <param name="streamTime">The time of the frame which is to be added, starting at zero.</param>
        /// <param name="streamTimeNext">The stream time following the frames added so far. If no frame has
        /// been added it's 0, even if a different start timestamp was used before adding the first frame.</param>
        /// <param name="emptyFramesToAdd">The number of frames that have to be repeated to fill the gap between
        /// the stream time of the frames added so far and the given stream time; 0 if there is no gap.</param>
        public void GetStreamInfo(ulong streamTime, out ulong streamTimeNext, out uint emptyFramesToAdd)
        {
            // Calculate next StreamTime according to the last frame added.
            var lastFrameNumber = this.statistics.NumberOfFramesAdded;
            // Each frame spans FrameDuration * 300 stream-time units; e.g. FrameDuration 3000 with
            // 3 frames written gives 3 * 900000 = 2700000.
            streamTimeNext = (ulong)lastFrameNumber *
                             (ulong)(this.movieWriterInitOptions.FrameDuration * 300);
            // The first check covers equality (no empty frame required), but also avoids false results
            // in the second check.
            if (streamTime <= streamTimeNext)
            {
                emptyFramesToAdd = 0;
                return;
            }
            ulong diff = streamTime - streamTimeNext;
            // The quotient is truncated: streamTime 5000000 leaves a diff of 2300000, which yields
            // 2 whole frames of 900000 with the rest dropped. A FrameDuration of 0 makes this
            // division throw DivideByZeroException for any positive streamTime.
            emptyFramesToAdd = (uint)(
                diff / (ulong)(this.movieWriterInitOptions.FrameDuration * 300));
        }

        /// <summary>
        /// Throws when not initialized, so a second Close fails.
        /// </summary>
        public void Close()
        {
            this.CheckIfInitialized();
            if (this.dataPipe != null)
            {
                this.dataPipe.Dispose();
                // Set to null so that the Dispose call below does not dispose the pipe a second
                // time.
                this.dataPipe = null;
            }
            if (this.process != null)
            {
                // Waits at most ten seconds for the encoder; the result is ignored and the process
                // is disposed either way.
                this.process.WaitForExit(10000);
            }

            this.Dispose();
            // Dropping the buffers frees the frame memory, and a later Initialize creates new
            // ones.
            this.bitmapBuffers = null;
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
            // Only managed members are released, and only on the explicit Dispose path; the
            // finalizer call with false does nothing.
            if (disposing)
            {
                if (this.dataPipe != null)
                {
                    this.dataPipe.Dispose();
                }

                if (this.process != null)
                {
                    this.process.Dispose();
                }
            }
        }

        private static int CalcConsolidatedWidth(int width)
        {
            return width & ~0x01;
        }

        private static int CalcConsolidatedHeight(int height)
        {
            return height & ~0x01;
        }

        /// <summary>
        /// Throws only when the file exists and overwriting is off. With overwriting on, an
        /// existing file passes and the encoder is started with -y.
        /// </summary>
        private static void CheckForFileExists(MovieWriterInitOptions movieWriterInitOptions)
        {
            bool fileExists = File.Exists(movieWriterInitOptions.FileName);

            if (!movieWriterInitOptions.OverwriteExistingFile)
            {
                if (fileExists)
                {
                    throw new ExportImageWriterException(
                        "Cannot create movie-file",
                        ExportImageWriterException.Category.FileIO,
                        true)
                    {
                        Data =
                        {
                            { "Filename", movieWriterInitOptions.FileName },
                            { "DuringFileCreation", true }
                        }
                    };
                }
            }
        }

        /// <summary>
        /// Starts from FrameDuration/90000 and divides both parts by their gcd. After one division
        /// the gcd is 1, so the loop runs at most twice. FrameDuration 3000 gives gcd 3000 and
        /// 1/30, while 0 gives 0/1 because Gcd(0, 90000) is 90000.
        /// </summary>
        private static void CalcFrameRateRational(int frameDuration, out int frameRateNumerator, out int frameRateDenumerator)
        {
            // The implementation does not optimize for the scenario e.g. "1 / 10" (which will not be reduced)
            frameRateNumerator = frameDuration;
            frameRateDenumerator = 90000;
            for (; ; )
            {
                // Reduce common divisors
                int gcd = Gcd(frameRateNumerator, frameRateDenumerator);
                if (gcd == 1)
                {
                    break;
                }
                frameRateNumerator = frameRateNumerator / gcd;
                frameRateDenumerator = frameRateDenumerator / gcd;
            }
        }

        /// <summary>
        /// Euclid's algorithm by remainders: Gcd(3000, 90000) produces remainders 3000 and then 0,
        /// returning 3000.
        /// </summary>
        private static int Gcd(int a, int b)
        {
            while (b != 0)
            {
                int t = a % b;
                a = b;
                b = t;
            }

            return a;
        }

        /// <summary>
        /// Searches only while no path is known, so later Initialize calls reuse a successful
        /// search.
        /// </summary>
        private void EnsureFileNameFfmpeg()
        {
            if (this.HasValidFfmpegFileName)
            {
                return;
            }

            this.DetermineFfmpegPath();
        }

        /// <summary>
        /// Looks only in the running executable's folder: the primary name first, then each
        /// non-empty alternative in order, keeping the first that exists. If none exists the
        /// property stays unset and Initialize throws.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void DetermineFfmpegPath()
        {
            var filename = Path.Combine(AssemblyHelper.RunningExecutablePath, FfmpegExecutableName);
            if (File.Exists(filename))
            {
                this.FileNameFfmpeg = filename;
            }
            else
            {
                if (AlternativeFfmpegExecutableNames != null)
                {
                    foreach (string name in AlternativeFfmpegExecutableNames)
                    {
                        if (!string.IsNullOrEmpty(name))
                        {
                            filename = Path.Combine(AssemblyHelper.RunningExecutablePath, name);
                            if (File.Exists(filename))
                            {
                                this.FileNameFfmpeg = filename;
                                break;
                            }
                        }
                    }
                }
            }
        }

        private void CheckIfInitialized()
        {
            if (this.dataPipe == null)
            {
                throw new InvalidOperationException("Instance of class FfmpegDriver is not initialized.");
            }
        }

        /// <remarks>
        /// No argument-check is made.
        /// The bitmap-source will be either scaled or clipped in a way that it fits into the output buffer.
        /// </remarks>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        private unsafe void ConvertBitmapSourceToYv12(BitmapSource bitmapSource)
        {
            // Copies only the top-left region of the even size into the RGB buffer, using the
            // padded row pitch.
            bitmapSource.CopyPixels(
                new Int32Rect(0, 0, this.ConsolidatedWidth, this.ConsolidatedHeight),
                this.bitmapBuffers.RgbBuffer,
                this.bitmapBuffers.RgbPitch,
                0);

            // Both arrays are pinned so their addresses stay fixed during the native call. With a
            // zero width or height the arrays are empty, and taking element 0 throws
            // IndexOutOfRangeException.
            fixed (byte* yv12 = &this.bitmapBuffers.BufferYv12Buffer[0])
            {
                fixed (byte* rgb = &this.bitmapBuffers.RgbBuffer[0])
                {
                    // The IPP routine turns interleaved BGR into three planes: Y at the buffer
                    // start and the quarter-size chroma planes at OffsetToU and OffsetToV, each
                    // with its own pitch.
                    IppPrimitives.BGRToYCbCr420_8u_C3P3R(
                        (IntPtr)rgb,
                        this.bitmapBuffers.RgbPitch,
                        (IntPtr)yv12,
                        this.bitmapBuffers.PitchForY,
                        (IntPtr)(yv12 + this.bitmapBuffers.OffsetToU),
                        this.bitmapBuffers.PitchForU,
                        (IntPtr)(yv12 + this.bitmapBuffers.OffsetToV),
                        this.bitmapBuffers.PitchForV,
                        this.ConsolidatedWidth,
                        this.ConsolidatedHeight);
                }
            }
        }

        // These bitmap-buffers will be reused, thus avoiding memory fragmentation.
        private class BitmapBuffers
        {
            private readonly int pitchRgb;

            private readonly byte[] rgb;

            private readonly byte[] bufferYv12;

            private readonly int offsetToU;

            private readonly int offsetToV;

            private readonly int pitchY;

            private readonly int pitchUorV;

            [SuppressMessage("Microsoft.Design", "CA1062:Validate")]
            public BitmapBuffers(int width, int height)
            {
                // For 640 x 480: RGB pitch 1920 and 921600 bytes, Y pitch 640, chroma pitch 320.
                // The YV12 buffer holds 307200 Y bytes plus two 76800-byte planes, 460800 in
                // total, with U at 307200 and V at 384000.
                this.pitchRgb = CalcPitchRgb24(width);
                this.pitchY = CalcPitchY(width);
                this.pitchUorV = CalcPitchUorV(width);
                this.rgb = new byte[this.pitchRgb * height];
                this.bufferYv12 = new byte[(this.pitchY * height) + ((2 * this.pitchUorV * height) / 2)];
                this.offsetToU = this.pitchY * height;
                this.offsetToV = (this.pitchY * height) + ((this.pitchUorV * height) / 2);
            }

            [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
            public int RgbPitch
            {
                get
                {
                    return this.pitchRgb;
                }
            }

            [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
            public int PitchForY
            {
                get
                {
                    return this.pitchY;
                }
            }

            [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
            public int PitchForU
            {
                get
                {
                    return this.pitchUorV;
                }
            }

            [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
            public int PitchForV
            {
                get
                {
                    return this.pitchUorV;
                }
            }

            public byte[] RgbBuffer
            {
                get
                {
                    return this.rgb;
                }
            }

            [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
            public int RgbBufferSize
            {
                get
                {
                    return this.rgb.Length;
                }
            }

            public byte[] BufferYv12Buffer
            {
                get
                {
                    return this.bufferYv12;
                }
            }

            [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
            public int OffsetToU
            {
                get
                {
                    return this.offsetToU;
                }
            }

            [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
            public int OffsetToV
            {
                get
                {
                    return this.offsetToV;
                }
            }

            private static int CalcPitchRgb24(int width)
            {
                // Rounds three bytes per pixel up to a multiple of four, e.g. width 642 gives
                // 1926, padded to 1928.
                return ((width * 3) + 3) / 4 * 4;
            }

            private static int CalcPitchY(int width)
            {
                return width;
            }

            private static int CalcPitchUorV(int width)
            {
                // Integer halving, exact because the callers pass even widths.
                return width / 2;
            }
        }

        private class Statistics
        {
            [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
            public long NumberOfFramesAdded
            {
                get
                {
                    return this.numberOfFramesAdded;
                }
            }

            private long numberOfFramesAdded;

            public void Clear()
            {
                this.numberOfFramesAdded = 0;
            }

            public void IncNumberOfFramesAdded()
            {
                ++this.numberOfFramesAdded;
            }
        }
    }
}

/*
 * Adapts the movie-writer interface to FfmpegDriver for mov output, passing initialization
 * straight through. For each incoming frame it uses the timestamp to decide whether to drop it,
 * pads any gap by repeating the previous frame, then scales the image and hands it to the driver.
 * Initialize must come before AddFrame, and Close ends the encoding.
 */
namespace Zenlelio.Micro.Processing
{
    #region using

    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Media.Imaging;

    using Zenlelio.Micro.Interfaces;

    #endregion

    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    internal class FfmpegMovMovieWriter : IMovieWriter, IDisposable
    {
        #region Construction and Destruction

        /// <summary>
        /// The driver is created here but does nothing until Initialize.
        /// </summary>
        public FfmpegMovMovieWriter(string ffmpegEncodingOptions)
        {
            this.ffmpegEncodingOptions = ffmpegEncodingOptions;
            this.ffmpegDriver = new FfmpegDriver();
        }

        #endregion

        #region Properties and Indexers (2 non-public)

        protected MovieWriterInitOptions InitOptions
        {
            get
            {
                return this.initOptions;
            }

            private set
            {
                this.initOptions = value;
            }
        }

        protected string FfmpegEncodingOptions
        {
            get
            {
                // Null options are passed on as an empty string.
                return this.ffmpegEncodingOptions ?? string.Empty;
            }
        }

        #endregion

        #region Methods and Operators

        public MovieWriterInfo GetInfo()
        {
            return movieWriterInfo;
        }

        public void Initialize(MovieWriterInitOptions initOpts)
        {
            this.ffmpegDriver.Initialize(initOpts, this.FfmpegEncodingOptions);
            // Stored only after the driver has initialized successfully; AddFrame reads the target
            // size from it.
            this.InitOptions = initOpts;
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public AddFrameRV AddFrame(AddFrameInfo info)
        {
            // Calculate the next frame time and number of empty frames according to the startTime of the frame.
            ulong streamTimeNext;
            uint emptyFramesToAdd;
            // Example with FrameDuration 3000 and three frames written: the next stream time is
            // 2700000. A frame stamped 2000000 is dropped, one at 2700000 is written with no
            // padding, and one at 5000000 first repeats the last frame twice. A timestamp of 0 is
            // never dropped.
            this.ffmpegDriver.GetStreamInfo(info.Timestamp, out streamTimeNext, out emptyFramesToAdd);

            // Check if the current frame shall be skipped
            if (info.Timestamp != 0 && info.Timestamp < streamTimeNext)
            {
                // Skip this frame, jump immediately to the exit. 
                return default(AddFrameRV); // No meaning
            }

            // Fill gap in timeline between own stream time and the timestamp delivered with the add frame method.
            if (emptyFramesToAdd > 0)
            {
                // add last frame multiple times
                this.ffmpegDriver.ReAddLastFrame((int)emptyFramesToAdd);
            }

            // Add the new frame
            BitmapSource bitmapSource = BitmapSourceScaler.GetBitmapSourceForMovieFrameBGR24(info.ResizeMode, this.InitOptions.Width, this.InitOptions.Height, 1.0, false, info.BitmapSource);
            // The scaler output is sized from InitOptions, and the driver then copies its top-left
            // even-sized region.
            this.ffmpegDriver.AddFrame(bitmapSource);

            // The returned value is always the default.
            return default(AddFrameRV); // No meaning
        }

        public void Close()
        {
            this.ffmpegDriver.Close();
        }

        /// <summary>
        /// Disposes only the driver, which releases the pipe and the process.
        /// </summary>
        public void Dispose()
        {
            this.ffmpegDriver.Dispose();
        }

        #endregion

        #region Fields

        /// <summary>
        /// Shared by all instances; it only suggests the mov extension.
        /// </summary>
        private static readonly MovieWriterInfo movieWriterInfo = new MovieWriterInfo { SuggestedExtension = "mov" };

        private readonly string ffmpegEncodingOptions;

        private readonly FfmpegDriver ffmpegDriver;

        private MovieWriterInitOptions initOptions;

        #endregion
    }
}

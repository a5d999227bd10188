/*
 * Implements the common life cycle of FFmpeg-based movie export writers. Initialize only stores
 * the init options. The first AddImage creates the IMovieWriter through the subclass factory,
 * fills its init options (size, frame duration, generated file name, overwrite flag) and
 * initializes it; every frame then goes through the base class's retry loop. Finish and Dispose
 * close and release the movie writer and also dispose the MDWriter held by the init options.
 * Subclasses supply the writer factory, format limits, default options, and bit rates built with
 * InterpolateBitRate.
 */
namespace Zenlelio.Micro.Processing
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows.Media;
    using Zenlelio.Micro.Interfaces;
    using Zenlelio.Micro.Utilities;

    /// <summary>Abstract base class for movie image writers that are using Ffmpeg as basis.</summary>
    internal abstract class ExportImageWriterMovieFfmpegBase : ExportImageWriterMovieBase, IMovieExportWriter
    {
        ////-----------------------------------------------------------------------------

        private ImageWriterCapabilities capabilities;
        /// <summary>
        /// Null until the first AddImage; set back to null when creation fails or the writer is
        /// disposed.
        /// </summary>
        private IMovieWriter movieWriter;
        /// <summary>
        /// Set by Initialize and read by every later step, so Initialize must run before AddImage.
        /// </summary>
        private IExportWriterInitOptions initOptions;

        /// <summary>Initializes a new instance of the ExportImageWriterMovieFfmpeg class.</summary>
        /// <param name="clsid">Guid for build factory</param>
        protected ExportImageWriterMovieFfmpegBase(Guid clsid)
            : base (clsid)
        {
            // Capabilities are fixed at construction: movie export accepts only Bgr24 frames,
            // whatever the options say.
            capabilities = new ImageWriterCapabilities();

            List<PixelFormat> pixFmts = new List<PixelFormat>(1);
            pixFmts.Add(PixelFormats.Bgr24);
            capabilities.Pixelfmts = new ReadOnlyCollection<PixelFormat>(pixFmts);
        }

        /// <summary>
        /// The same field Initialize sets; subclasses read it to build bit rates and init options.
        /// </summary>
        protected IExportWriterInitOptions InitOptions
        {
            get { return this.initOptions; }
            set { this.initOptions = value; }
        }

        /// <summary>
        /// Each subclass returns a fresh default options object of its own format-specific type.
        /// </summary>
        protected abstract ExportImageWriterOptions GetOptionsCore();

        /// <summary>
        /// Gets movie writer format information.
        /// </summary>
        public MovieWriterFormatInfo MovieWriterInfo
        {
            // Evaluated on every read; the subclasses here return one static instance shared by
            // all writers of their type.
            get { return this.GetMovieWriterFormatInfoCore(); }
        }

        protected abstract MovieWriterFormatInfo GetMovieWriterFormatInfoCore();

        //// ----------------------------------------------------------------------------------

        /// <summary>
        /// Get options for writing this writer's file format.
        /// </summary>
        /// <returns>Options of the type that is specific to this writer.</returns>
        public ExportImageWriterOptions GetOptions()
        {
            return GetOptionsCore();
        }

        /// <summary>
        /// Gets the capabilities.
        /// </summary>
        public ImageWriterCapabilities Capabilities
        {
            get
            {
                return capabilities;
            }
        }

        /// <summary>
        /// Gets movie writer initialization options.
        /// </summary>
        /// <returns>Movie writer initialization options.</returns>
        protected virtual MovieWriterInitOptions GetMovieWriterInitOptionsCore()
        {
            // Subclasses may override this to return a derived init options type and reuse
            // SetMovieWriterInitOptions for the common fields.
            MovieWriterInitOptions initOpts = new MovieWriterInitOptions();
            this.SetMovieWriterInitOptions(initOpts);

            return initOpts;
        }

        /// <summary>
        /// Sets movie writer initialization options.
        /// </summary>
        /// <param name="initOpts">Movie writer initialization options.</param>
        protected void SetMovieWriterInitOptions(MovieWriterInitOptions initOpts)
        {
            // When the options are not movie options, the fields keep the defaults of
            // MovieWriterInitOptions.
            ExportImageWriterMovieOptions2 movieOptions = this.InitOptions.Options as ExportImageWriterMovieOptions2;
            if (movieOptions != null)
            {
                initOpts.Width = movieOptions.Width;
                initOpts.Height = movieOptions.Height;
                // The duration is in 90 kHz ticks and rounded to the nearest integer by adding 0.5
                // before truncating; for example, 3003.4 becomes 3003 and 3003.6 becomes 3004.
                initOpts.FrameDuration = (int)(movieOptions.FrameDuration90kHz + 0.5);
            }
        }

        //// ----------------------------------------------------------------------------------

        private void EnsureMovieWriter(bool tryToOverwrite)
        {
            // Only the first call, made in the Virgin state, builds the writer; later calls just
            // keep the state at MovieStarted.
            if (State.State == MovieState.StateValue.Virgin)
            {
                try
                {
                    // Order matters: InitializeMovieWriter asks the writer created here for its
                    // suggested extension.
                    CreateMovieWriter();
                    InitializeMovieWriter(tryToOverwrite);
                }
                catch (Exception)
                {
                    // A writer that was created but failed to initialize is disposed and cleared.
                    // The state stays Virgin, so the next AddImage starts over.
                    if (movieWriter != null)
                    {
                        movieWriter.Dispose();
                        movieWriter = null;
                    }

                    throw;
                }
            }

            State.State = MovieState.StateValue.MovieStarted;
        }

        private void CreateMovieWriter()
        {
            // The subclass builds its bit-rate-dependent FFmpeg arguments at this point, so
            // InitOptions must already hold the final options.
            movieWriter = CreateMovieWriterCore();
            if (movieWriter == null)
            {
                throw new NotSupportedException("Creating the MovieWriter failed");
            }
        }

        private void InitializeMovieWriter(bool tryToOverwrite)
        {
            MovieWriterInitOptions initOpts = GetMovieWriterInitOptionsCore();

            // The file extension comes from the created writer, not from the options.
            MovieWriterInfo movWriterInfo = movieWriter.GetInfo();
            // Only the export mode is set on an otherwise default naming info before the file name
            // is generated.
            ExportNamingPictureInfo pi = default(ExportNamingPictureInfo);
            pi.ImgProcessingInfo.ExportMode = ImageProcessingInfo.Mode.ExportOther;
            initOpts.FileName = initOptions.PicNaming.GenerateFilename(pi, movWriterInfo.SuggestedExtension);
            // The overwrite flag comes from the first frame's add info, since later frames never
            // reach this code.
            initOpts.OverwriteExistingFile = tryToOverwrite;

            movieWriter.Initialize(initOpts);
        }

        /// <summary>
        /// Returns the concrete FFmpeg writer; a null result makes CreateMovieWriter throw
        /// NotSupportedException.
        /// </summary>
        protected abstract IMovieWriter CreateMovieWriterCore();

        /// <summary>
        /// Initialize the image writer.
        /// </summary>
        /// <param name="initOptions">Initialization options.</param>
        /// <param name="aspects">List of channel aspect names that are used in this image sequence.</param>
        public virtual void Initialize(IExportWriterInitOptions initOptions, IDictionary<string, object> aspects)
        {
            // Only stores the options; no file is created until the first AddImage.
            this.initOptions = initOptions;
        }

        /// <summary>
        /// Add an image.
        /// </summary>
        /// <param name="addInfo">Writer add image information.</param>
        public void AddImage(ExportWriterAddImageInfo addInfo)
        {
            // The first call creates and opens the movie; later calls find the state at
            // MovieStarted and skip that step.
            EnsureMovieWriter(addInfo.Overwrite);
            
            // Options of another type make AddImageBase fall back to the Fit resize mode.
            ExportImageWriterMovieOptions2 movieOptions = this.InitOptions.Options as ExportImageWriterMovieOptions2;

            // Blocks until the frame is accepted or the user cancels.
            AddImageBase(addInfo, this.movieWriter, movieOptions);
        }

        /// <summary>
        /// Finish writing.
        /// </summary>
        public void Finish()
        {
            // Finishing closes and releases the movie writer through the same path as Dispose.
            this.Dispose(true);
        }

        /// <summary>
        /// Dispose of resources (but not this).
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Adds the seven fixed video formats shared by the H.264 and MPEG-4 writers. Frame
        /// durations are in 90 kHz ticks: 3600 is 25 frames per second, 3003 about 29.97, and 1800
        /// is 50.
        /// </summary>
        protected static void AddStandardFormats(IList<MovieWriterVideoInfo> list)
        {
            list.Add(new MovieWriterVideoInfo
            {
                Width = 360,
                Height = 288,
                FrameDuration = 3600,
                AspectRatio = MovieAspectRatio.FourByThree
            });

            list.Add(new MovieWriterVideoInfo
            {
                Width = 360,
                Height = 240,
                FrameDuration = 3003,
                AspectRatio = MovieAspectRatio.FourByThree
            });

            list.Add(new MovieWriterVideoInfo
            {
                Width = 720,
                Height = 576,
                FrameDuration = 3600,
                AspectRatio = MovieAspectRatio.FourByThree
            });

            list.Add(new MovieWriterVideoInfo
            {
                Width = 720,
                Height = 480,
                FrameDuration = 3003,
                AspectRatio = MovieAspectRatio.FourByThree
            });

            // The only entry at 1800 ticks, that is 50 frames per second.
            list.Add(new MovieWriterVideoInfo
            {
                Width = 1280,
                Height = 720,
                FrameDuration = 1800,
                AspectRatio = MovieAspectRatio.SixteenByNine
            });

            // Full HD appears twice, at 25 and at about 29.97 frames per second.
            list.Add(new MovieWriterVideoInfo
            {
                Width = 1920,
                Height = 1080,
                FrameDuration = 3600,
                AspectRatio = MovieAspectRatio.SixteenByNine
            });

            list.Add(new MovieWriterVideoInfo
            {
                Width = 1920,
                Height = 1080,
                FrameDuration = 3003,
                AspectRatio = MovieAspectRatio.SixteenByNine
            });
        }

        /// <summary>
        /// Interpolate bit rate for movie frame.
        /// </summary>
        /// <param name="minRate">Lowest bit rate</param>
        /// <param name="defaultRate">Default bit rate</param>
        /// <param name="maxRate">Highest bit rate</param>
        /// <param name="quality">Quality value between 0.0 (minmal quality) and 2.0 (max quality).</param>
        /// <param name="movieOptions">Movie options.</param>
        /// <returns>Interpolated bit rate in bit per second</returns>
        protected static double InterpolateBitRate(double minRate, double defaultRate, double maxRate, double quality, ExportImageWriterMovieOptions2 movieOptions)
        {
            // The frame rate is 90000 divided by the duration in 90 kHz ticks, so 3600 gives 25
            // frames per second; the frame size comes from the options' width and height.
            return InterpolateBitRate(minRate, defaultRate, maxRate, quality, 90000.0 / movieOptions.FrameDuration90kHz, new System.Drawing.Size(movieOptions.Width, movieOptions.Height));
        }

        /// <summary>
        /// Interpolate bit rate for movie frame.
        /// </summary>
        /// <param name="minRate">Lowest bit rate</param>
        /// <param name="defaultRate">Default bit rate</param>
        /// <param name="maxRate">Highest bit rate</param>
        /// <param name="quality">Quality value between 0.0 (minmal quality) and 2.0 (max quality).</param>
        /// <param name="frameRate">FrameRate</param>
        /// <param name="frameSize">Video frame size</param>
        /// <returns>Interpolated bit rate in bit per second</returns>
        protected static double InterpolateBitRate(double minRate, double defaultRate, double maxRate, double quality, double frameRate, System.Drawing.Size frameSize)
        {
            // The interpolated rate is scaled by the frame's pixel count relative to this constant
            // area.
            const double DefaultResolutionArea = 2.304e7;
            double rate;
            // Piecewise linear: quality 0 to 1 runs from minRate to defaultRate, 1 to 2 from
            // defaultRate to maxRate, and values outside 0 to 2 clamp to the ends.
            if (quality <= 1.0)
            {
                if (quality < 0.0)
                {
                    rate = minRate;
                }
                else
                {
                    // Example: minRate 100, defaultRate 300 and quality 0.5 give 200.
                    rate = (defaultRate - minRate) * quality + minRate;
                }
            }
            else
            {
                if (quality > 2.0)
                {
                    rate = maxRate;
                }
                else
                {
                    // Example: defaultRate 300, maxRate 700 and quality 1.5 give 500.
                    rate = (maxRate - defaultRate) * (quality - 1.0) + defaultRate;
                }
            }

            double resolutionArea = (double)frameSize.Width * frameSize.Height;
            // Example: a rate of 400 for a frame exactly the reference area at 25 frames per
            // second gives 10000 bits per second; halving the pixel count halves the result.
            double bitRate = rate * (resolutionArea / DefaultResolutionArea) * frameRate;

            return bitRate;
        }

        /// <summary>
        /// Finish and Dispose both run this; the movie writer is set to null after release, so a
        /// second call skips it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.initOptions != null)
                {
                    if (initOptions.MDWriter != null)
                    {
                        initOptions.MDWriter.Dispose();
                    }
                }

                if (movieWriter != null)
                {
                    // Close is called before Dispose on the movie writer.
                    movieWriter.Close();
                    movieWriter.Dispose();
                    movieWriter = null;
                }
            }
        }
    }
}

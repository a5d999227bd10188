/*
 * Defines the H.264 movie writer: a MOV container produced by FFmpeg with the libx264 codec. A
 * static constructor builds one format description shared by all instances, listing the standard
 * fixed formats and the free-size limits. When the base class creates the movie writer, the target
 * bit rate is computed from the option quality, frame size and frame rate. It is passed to FFmpeg
 * as -b:v in kbit/s, or left out when it cannot be computed.
 */
namespace Zenlelio.Micro.Processing
{
    using System;
    using System.Collections.Generic;
    using Zenlelio.Micro.Interfaces;

    /// <summary>Writes movies with H.264 compression.</summary>
    internal class ExportImageWriterMovieFfmpegMovH264 : ExportImageWriterMovieFfmpegBase
    {
        //// ---------------------------------------------------------------------------

        private static readonly Guid CLSIDMovieWriter = new Guid("3B8C00D4-235B-4151-BA3B-E0BE83FFDE90");

        /// <summary>
        /// Set once in the static constructor and handed to every instance, so changes made through
        /// MovieWriterInfo affect every H.264 writer.
        /// </summary>
        private static MovieWriterFormatInfo formatInfo;

        /// <summary>
        /// Initializes static members of the ExportImageWriterMovieFfmpegMovH264 class.
        /// </summary>
        static ExportImageWriterMovieFfmpegMovH264()
        {
            //// define format information
            formatInfo = new MovieWriterFormatInfo();

            ////      fixed formats
            formatInfo.FixedFormats = new List<MovieWriterVideoInfo>();
            // Uses the same seven standard formats as the MPEG-4 writer.
            AddStandardFormats(formatInfo.FixedFormats);

            ////      free format limits
            formatInfo.FreeFormatLimits = new MovieWriterFreeVideoInfo
            {
                MinWidth = 100,
                MaxWidth = 1920,
                MinHeight = 100,
                MaxHeight = 1080,
                MinFrameDuration = 1,
                MaxFrameDuration = 90000
            };
        }

        /// <summary>Initializes a new instance of the ExportImageWriterMovieFfmpegMovH264 class.</summary>
        public ExportImageWriterMovieFfmpegMovH264() : base(CLSIDMovieWriter)
        {
        }

        /// <summary>
        /// Gets build factory GUID.
        /// </summary>
        public static Guid ClsidMovieWriter
        {
            get { return CLSIDMovieWriter; }
        }

        /// <summary>
        /// Determines whether the component is available.
        /// </summary>
        /// <returns>True, if it is available, false, if not.</returns>
        public static bool IsAvailable()
        {
            // Always reports available; nothing is checked.
            return true;
        }

        /// <summary>
        /// Gets movie writer format information.
        /// </summary>
        /// <returns>Movie writer format information.</returns>
        protected override MovieWriterFormatInfo GetMovieWriterFormatInfoCore()
        {
            // Returns the shared static instance, not a copy.
            return formatInfo;
        }

        /// <summary>
        /// Create a movie writer.
        /// </summary>
        /// <returns>Movie writer.</returns>
        protected override IMovieWriter CreateMovieWriterCore()
        {
            // Runs when the first frame arrives, so the rate reflects the options at that moment.
            int rate = this.CalcBitRate();
            string options;
            // A rate of -1, which means no usable options, or of 0 drops the -b:v argument
            // entirely.
            if (rate > 0)
            {
                // The k suffix makes the value kbit/s; for example, 9000 becomes -b:v 9000k.
                options = string.Format("-f mov -vcodec libx264 -b:v {0}k", rate);
            }
            else
            {
                options = string.Format("-f mov -vcodec libx264");
            }

            // The argument string is handed to the FFmpeg MOV writer as built here.
            return new Zenlelio.Micro.Processing.FfmpegMovMovieWriter(options);
        }

        /// <summary>
        /// Get options for writing this writer's file format.
        /// </summary>
        /// <returns>Options of the type that is specific to this writer.</returns>
        protected override ExportImageWriterOptions GetOptionsCore()
        {
            // New defaults of the H.264 options type, which CalcBitRate recognises for its quality
            // mapping.
            return new ExportImageWriterMovieOptionsFfmpegH264();
        }

        private static int CalcBitRate(double quality, ExportImageWriterMovieOptions2 movieOptions)
        {
            // Minimum 200000 / 0.75, about 266667; default 4000000; maximum 20000000. Quality 1.0
            // therefore uses the default rate before scaling by frame size and rate.
            double rate = ExportImageWriterMovieFfmpegBase.InterpolateBitRate((double)(200000.0 / 0.75), 4000000.0, 20000000.0, quality, movieOptions);
            // Converted to kbit/s and rounded to the nearest integer, with ties going to the even
            // value.
            return Convert.ToInt32(rate / 1000.0);
        }

        private int CalcBitRate()
        {
            IExportWriterInitOptions initOptions = this.InitOptions;
            if (initOptions == null)
            {
                // -1 signals that no rate could be computed; the caller then omits -b:v.
                return -1;
            }

            // The neutral quality 1.0 selects the default rate when the options carry no H.264
            // quality.
            double quality = 1.0;

            ExportImageWriterMovieOptions2 movieOptions = initOptions.Options as ExportImageWriterMovieOptions2;
            if (movieOptions == null)
            {
                return -1;
            }

            // Quality mapping: 50 gives 1.0, 0 gives 0.0, and 100 gives 2.0; 75 gives 1.5, halfway
            // between the default and maximum rates.
            ExportImageWriterMovieOptionsFfmpegH264 opts = movieOptions as ExportImageWriterMovieOptionsFfmpegH264;
            if (opts != null)
            {
                //// base is 1.0, but because of 50% is the default
                quality = (opts.Quality - 50) / 50.0 + 1.0;
            }

            // Example: quality 1.0 at 1920×1080 and 25 frames per second gives 4000000 × 0.09 × 25
            // = 9000000 bit/s, written as 9000k.
            return CalcBitRate(quality, movieOptions);
        }
    }
}

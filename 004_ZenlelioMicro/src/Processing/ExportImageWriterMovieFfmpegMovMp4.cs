/*
 * Defines the MPEG-4 movie writer: a MOV container written by FFmpeg with the mpeg4 codec and a
 * fixed profile argument. It shares the standard fixed formats and free-size limits with the H.264
 * writer through a static description built once. Besides the bit rate passed on the FFmpeg
 * command line, it can give a quality value to the movie writer. It does so through a
 * quality-carrying init options type, chosen when the options support it.
 */
namespace Zenlelio.Micro.Processing
{
    using System;
    using System.Collections.Generic;
    using Zenlelio.Micro.Interfaces;

    /// <summary>Writes movies with MPEG-4 compression.</summary>
    internal class ExportImageWriterMovieFfmpegMovMp4 : ExportImageWriterMovieFfmpegBase
    {
        //// ---------------------------------------------------------------------------

        private static readonly Guid CLSIDMovieWriter = new Guid("5FB017F3-5BA0-4FC0-BA2B-E3AC00AE90AA");

        //// FFMpeg 1-Pass VBR Encoding Settings:
        ////    With normal VBR mode it's possible to set the encoder to match target rate by setting -b:v 

        private static MovieWriterFormatInfo formatInfo;

        /// <summary>
        /// Initializes static members of the ExportImageWriterMovieFfmpegMovMp4 class.
        /// </summary>
        static ExportImageWriterMovieFfmpegMovMp4()
        {
            ////   define format information
            formatInfo = new MovieWriterFormatInfo();

            ////   fixed formats
            formatInfo.FixedFormats = new List<MovieWriterVideoInfo>();
            // Same seven standard formats as the H.264 writer.
            AddStandardFormats(formatInfo.FixedFormats);

            ////   free format limits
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

        /// <summary>Initializes a new instance of the ExportImageWriterMovieFfmpegMovMp4 class.</summary>
        public ExportImageWriterMovieFfmpegMovMp4()
            : base(CLSIDMovieWriter)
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
            // Returns the shared static instance built in the static constructor.
            return formatInfo;
        }

        /// <summary>
        /// Gets movie writer initialization options.
        /// </summary>
        /// <returns>Movie writer initialization options.</returns>
        protected override MovieWriterInitOptions GetMovieWriterInitOptionsCore()
        {
            // When the options carry a quality, a derived init options type is filled so the movie
            // writer also receives the raw Quality value.
            ExportImageWriterMovieQualityOptions opts = InitOptions.Options as ExportImageWriterMovieQualityOptions;
            if (opts != null)
            {
                MovieWriterInitOptionsQuality initOpts = new MovieWriterInitOptionsQuality();
                // Width, height and frame duration are filled by the shared base helper before the
                // quality is added.
                this.SetMovieWriterInitOptions(initOpts);
                initOpts.Quality = opts.Quality;

                return initOpts;
            }

            // Other option types fall back to the plain init options of the base class.
            return base.GetMovieWriterInitOptionsCore();
        }

        /// <summary>
        /// Create a movie writer.
        /// </summary>
        /// <returns>Movie writer.</returns>
        protected override IMovieWriter CreateMovieWriterCore()
        {
            // Computed when the first frame arrives, from the options held at that moment.
            int rate = this.CalcBitRate();
            string options;
            if (rate > 0)
            {
                // The profile argument is fixed; only the bit rate varies, given in kbit/s.
                options = string.Format("-f mov -vcodec mpeg4 -profile:v 15 -b:v {0}k", rate);
            }
            else
            {
                // Used when no rate could be computed, so FFmpeg receives no -b:v.
                options = string.Format("-f mov -vcodec mpeg4 -profile:v 15");
            }

            // The argument string is handed to the FFmpeg MOV writer as built here.
            return new FfmpegMovMovieWriter(options);
        }

        /// <summary>
        /// Get options for writing this writer's file format.
        /// </summary>
        /// <returns>Options of the type that is specific to this writer.</returns>
        protected override ExportImageWriterOptions GetOptionsCore()
        {
            // New defaults of the MP4 options type, which CalcBitRate recognises for its quality
            // mapping.
            return new ExportImageWriterMovieOptionsFfmpegMp4();
        }

        private static int CalcBitRate(double quality, ExportImageWriterMovieOptions2 movieOptions)
        {
            // Minimum 576000, default 3000000 × 1.92 = 5760000, maximum 3000000 × 8 × 1.2 =
            // 28800000, all before scaling by frame size and rate.
            double rate = ExportImageWriterMovieFfmpegBase.InterpolateBitRate(576000.0, (double)(3000000 * 1.92), (double)(3000000 * 8 * 1.2), quality, movieOptions);
            // Example: quality 1.0 at 1920×1080 and 25 frames per second gives 5760000 × 0.09 × 25
            // = 12960000 bit/s, written as 12960k.
            return Convert.ToInt32(rate / 1000.0);
        }

        private int CalcBitRate()
        {
            IExportWriterInitOptions initOptions = this.InitOptions;
            if (initOptions == null)
            {
                // -1 signals that no init options exist yet; the caller then omits -b:v.
                return -1;
            }

            // The neutral quality 1.0 selects the default rate when the options carry no MP4
            // quality.
            double quality = 1.0;

            ExportImageWriterMovieOptions2 movieOptions = initOptions.Options as ExportImageWriterMovieOptions2;
            if (movieOptions == null)
            {
                return -1;
            }

            // Only MP4 options change the quality. Their Quality 50 maps to 1.0, 0 to 0.0, and 100
            // to 2.0.
            ExportImageWriterMovieOptionsFfmpegMp4 opts = movieOptions as ExportImageWriterMovieOptionsFfmpegMp4;
            if (opts != null)
            {
                //// base is 1.0, but because of 50% is the default
                quality = (opts.Quality - 50) / 50.0 + 1.0;
            }

            // Other movie options still get a bit rate, computed at the neutral quality.
            return CalcBitRate(quality, movieOptions);
        }
    }
}

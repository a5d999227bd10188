/*
 * Exports an image document as a movie. The settings held in a MovieExportSettings instance drive
 * an ImageExporter, which gets a movie writer created by the writer factory from the selected
 * class id, plus a clone of the stored writer options. The constructor switches to a
 * movie-category writer if the stored id does not name one. ExecuteCore builds the exporter
 * options, resolves the output name, can clamp the frame size to the writer's free-format limits,
 * and then exports. CalculateStatistics runs the same preparation without writing and reports the
 * frame count and duration through a callback. Batch merging and XML persistence change the same
 * settings object that execution reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Zenlelio.Micro;
using CyriTix;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing.BatchProcessing;


namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Registered as MovieExport; the same string is held in FunctionName and is what
    /// MergeAndApplyParameters compares incoming parameters against.
    /// </summary>
    [Function("MovieExport", "Exports document as movie files.")]
    public class MovieExport : ExportFunctionBase2, IBatchableFunction, IXPersistable
    {
        #region hidden stuff
        /// <summary>
        /// Compared ordinally with the function-name attribute of incoming parameters; any mismatch
        /// makes MergeAndApplyParameters reject them.
        /// </summary>
        private const string FunctionName = "MovieExport";
        #endregion

        #region members
        /// <summary>
        /// The one settings instance read by execution, statistics, batch merging and persistence;
        /// it is only assigned in the constructor and is changed in place afterwards.
        /// </summary>
        MovieExportSettings movieExportSettings;
        #endregion

        public MovieExport()
        {
            movieExportSettings = new MovieExportSettings();
            // Channels are chosen through the subset definition, which matches the SubsetString
            // that MergeAndApplyParameters maintains.
            movieExportSettings.MCChannelSelectionMode = MultichannelChannelSelectionMode.SubsetDefinition;

            // Must run after the settings exist, because it reads and may overwrite
            // MovieWriterClsid on them.
            InitializeMovieWriters();
            UseDirtyHandling = false; // must be false, otherwise we create permanent dependency on movie format options on the UI side - which we must NOT create !!!
        }

        #region Exposed Function Properties
        [FunctionProperty]
        public MovieExportSettings MovieExportSettings { get { return movieExportSettings; } }

        #endregion

        #region exposed methods and properties
        /// <summary>
        /// Every access goes to the factory's shared Instance, the same object ExecuteCore uses
        /// directly.
        /// </summary>
        private ExportImageWriterFactory ImageWriterFactory { get { return ExportImageWriterFactory.Instance; } }

        /// <summary>
        /// Result passed to the CalculateStatistics callback. An ImageCount of -1 means there was
        /// no image document or preparation failed, and a Duration of -1 means the duration is
        /// unknown.
        /// </summary>
        public struct MovieStatistics
        {
            public long ImageCount;
            public long Duration;

            /// <summary>
            /// Used on the failure paths, where Duration is left at -1.
            /// </summary>
            public MovieStatistics(long count)
            {
                ImageCount = count;
                Duration = -1;
            }
            public MovieStatistics(long count, long duration)
            {
                ImageCount = count;
                Duration = duration;
            }
        }

        /// <summary>
        /// Clamps the document's X and Y size into the writer's free-format limits, each axis on
        /// its own. Example: a 4000 x 300 image with limits of 16..1920 wide and 16..1080 high
        /// gives 1920 x 300. Returns false, with both outputs set to 0, when there is no document
        /// or the limits are invalid; otherwise it always returns true.
        /// </summary>
        public static bool CalculateVideoInfoFromImageDocument(ImageDocument imgDoc, MovieWriterFreeVideoInfo freeFormatInfo, out int width, out int height)
        {
            if (imgDoc == null || !freeFormatInfo.IsValid())
            {
                width = height = 0;
                return false;
            }

            int imageWidth = imgDoc.Bounds.SizeX;
            int imageHeight = imgDoc.Bounds.SizeY;

            // When both axes are in range the image size is used unchanged; the else branch would
            // give the same result, so this is only a shortcut.
            if (imageWidth >= freeFormatInfo.MinWidth &&
                imageWidth <= freeFormatInfo.MaxWidth &&
                imageHeight >= freeFormatInfo.MinHeight &&
                imageHeight <= freeFormatInfo.MaxHeight)
            {
                width = imageWidth;
                height = imageHeight;
            }
            else
            {
                // Each axis is clamped independently, so one axis can keep the image size while
                // the other moves to a limit.
                if (imageWidth < freeFormatInfo.MinWidth)
                    width = freeFormatInfo.MinWidth;
                else
                    if (imageWidth > freeFormatInfo.MaxWidth)
                        width = freeFormatInfo.MaxWidth;
                    else
                        width = imageWidth;

                if (imageHeight < freeFormatInfo.MinHeight)
                    height = freeFormatInfo.MinHeight;
                else
                    if (imageHeight > freeFormatInfo.MaxHeight)
                        height = freeFormatInfo.MaxHeight;
                    else
                        height = imageHeight;
            }

            return true;
        }

        /// <summary>
        /// Reports the frame count and total duration by preparing, but not running, an exporter
        /// set up from the same settings as ExecuteCore. Here no writer instance is assigned and no
        /// frame size is taken from the document. The callback is invoked exactly once on every
        /// path.
        /// </summary>
        public void CalculateStatistics(Action<MovieStatistics> action)
        {
            ImageDocument imgDoc = Input as ImageDocument;
            if (imgDoc == null)
            {
                action(new MovieStatistics(-1));
                return;
            }

            ImageExporterOptions options = new ImageExporterOptions();
            options.SetFromMovieExportSettings(MovieExportSettings);
            ImageExporter imgExporter = new ImageExporter();
            imgExporter.Doc = imgDoc;
            imgExporter.Options = options;

            // create movie writer options
            // we have copy constructor only on ExportImageWriterMovieOptions2 class
            ExportImageWriterMovieOptions2 movieOptions;
            // Working on a clone lets SetFrom override values without assigning to
            // MovieExportSettings.ImageWriterOptions; the cast requires the stored options to be
            // ExportImageWriterMovieOptions2.
            if (MovieExportSettings.ImageWriterOptions != null)
                movieOptions = (ExportImageWriterMovieOptions2)MovieExportSettings.ImageWriterOptions.Clone();
            else
                movieOptions = new ExportImageWriterMovieOptions2();

            // set/overwrite base class properties from our settings
            movieOptions.SetFrom(MovieExportSettings);
            options.ImgWriterOptions = movieOptions;
            // Any exception from Prepare becomes a -1 count rather than propagating, so callers
            // only ever hear back through the callback.
            try
            {
                imgExporter.Prepare();
            }
            catch (Exception)
            {
                action(new MovieExport.MovieStatistics(-1));
                return;
            }

            // get result frame count, frame duration
            long duration = -1;
            // Both values start at -1, and the callback receives -1 for any value the Try call
            // does not fill in, so count and duration can be missing independently.
            long count = -1;
            imgExporter.TryGetNumberOfImages(ref count);
            imgExporter.TryGetTotalDurationOfMovie(ref duration);
            action(new MovieExport.MovieStatistics(count, duration));
        }

        /// <summary>
        /// Function asks for pixeltype 
        /// </summary>
        /// <param name="pixelType">the pixeltype in question</param>
        /// <remarks>Would be cool to ask for CLSID as well. However, the nCam has a bit word width problem.
        /// It popped up at other places. As it is not popular now, we accept a small mismatch for now
        /// and do not ask for the writer. However, later it may turn out that we need it.</remarks>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return true; // writers manage pixeltypes, there is a conversion implicit, so this is generally supported
        }

        /// <summary>
        /// Public view of a factory class-info entry that carries only the display names and the
        /// class id.
        /// </summary>
        public struct MovieImageWriterInfo
        {
            public string FriendlyName;
            public string LongDisplayName;
            public Guid Clsid;

            internal MovieImageWriterInfo(ExportImageWriterFactory.ExportImageWriterClassInfo classInfo)
            {
                FriendlyName = classInfo.FriendlyName;
                LongDisplayName = classInfo.LongDisplayName;
                Clsid = classInfo.Clsid;
            }
        }

        /// <summary>
        /// Keeps only the movie-category writers from the factory list. Returns null rather than an
        /// empty list when the factory gives nothing or has no movie writer, so callers must check
        /// for null.
        /// </summary>
        public List<MovieExport.MovieImageWriterInfo> GetMovieImageWritersInfo()
        {
            List<ExportImageWriterFactory.ExportImageWriterClassInfo> cis = ImageWriterFactory.GetImageWriters();
            if (cis != null)
            {
                List<MovieExport.MovieImageWriterInfo> l = cis.Where(imgWriterClsInfo => imgWriterClsInfo.Category == ExportImageWriterFactory.ImageWriterCategory.Movie)
                             .Select(imgWriterClsInfo => new MovieExport.MovieImageWriterInfo(imgWriterClsInfo))
                             .ToList();
                if (l.Count > 0)
                    return l;
            }
            return null;
        }

        /// <summary>
        /// Creates a writer instance only to read its format description. Returns null when the id
        /// yields no writer, or a writer that is not an IMovieExportWriter.
        /// </summary>
        public MovieWriterFormatInfo GetMovieWriterFormatInfoForCLSID(Guid clsid)
        {
            IMovieExportWriter movieWriter = ImageWriterFactory.CreateImageWriter(clsid) as IMovieExportWriter;
            if (movieWriter != null)
            {
                return movieWriter.MovieWriterInfo;
            }
            return null;
        }

        /// <summary>
        /// Throws the wrong-number-of-inputs exception when the input is not an ImageDocument. The
        /// output name comes from the batch name generator first, then the configured naming
        /// format, then the document name without its last extension; for example, 'stack.v2.tif'
        /// becomes 'stack.v2'.
        /// </summary>
        protected override void ExecuteCore() //throws ProcessingFunctionException
        {
            ImageDocument imgDoc = Input as ImageDocument;
            if (imgDoc == null)
                throw ProcessingExceptionHelper.WrongNumberOfInputs(typeof(MovieExport).Name, 0, 1);

            ImageExporterOptions options = new ImageExporterOptions();
            options.SetFromMovieExportSettings(MovieExportSettings);

            string namingToUse;
            if (IsOperatingInBatchContext && BatchContext != null && BatchContext.IndexedNameGenerator != null)
                namingToUse = GetPrefixFromNaming(imgDoc, BatchContext.IndexedNameGenerator);
            else
                namingToUse = options.NamingOptions.NamingFormat;

            if (string.IsNullOrEmpty(namingToUse))
            {
                namingToUse = imgDoc.Name;
                int i = namingToUse.LastIndexOf('.');
                // The test i > 0 keeps a name that starts with a dot, such as '.hidden', whole
                // instead of emptying it.
                if (i > 0)
                    namingToUse = namingToUse.Substring(0, i);
            }

            // The replaced naming object has only NamingFormat set here; any other naming fields
            // take their defaults.
            options.NamingOptions = new ImageExporterNamingSettings { NamingFormat = namingToUse };

            ImageExporter imgExporter = new ImageExporter();
            imgExporter.Doc = imgDoc;
            imgExporter.Options = options;


            // create movie writer
            //
            imgExporter.ImageWriter = ExportImageWriterFactory.Instance.CreateImageWriter(this.MovieExportSettings.MovieWriterClsid);

            // create movie writer options
            // we have copy constructor only on ExportImageWriterMovieOptions2 class
            ExportImageWriterMovieOptions2 movieOptions;
            // Uses the same clone-and-override sequence as CalculateStatistics, so both start from
            // the same writer options.
            if (MovieExportSettings.ImageWriterOptions != null)
                movieOptions = (ExportImageWriterMovieOptions2)MovieExportSettings.ImageWriterOptions.Clone();
            else
                movieOptions = new ExportImageWriterMovieOptions2();

            // set/overwrite base class properties from our settings
            movieOptions.SetFrom(MovieExportSettings);

            // in case of reading settings UI from writer request imgDoc width&height from movie exporter
            if (MovieExportSettings.VideoFormatDeterminationMode == VideoFormatDeterminationMode.DetermineFromImageDocument)
                SetMovieExportSettingsForDetermineFromImageDocument(movieOptions, options, imgDoc);

            // Assigned only after the optional width and height override, so the exporter receives
            // the final frame size.
            options.ImgWriterOptions = movieOptions;

            // just to make sure we do not get roi-coordinates o.k., if the frame is scaled (WPF-216)
            PanAndZoomSettings panZoom = imgExporter.Options.PanAndZoom;
            // Caps each rendered image at 2000 pixels in width or height. The pan-and-zoom
            // settings are read, changed and assigned back, so the cap reaches the exporter
            // through the Options setter.
            panZoom.MaxWidthOrHeightPerImage = 2000;
            imgExporter.Options.PanAndZoom = panZoom;

            // Routes exporter progress to ExecuteSite.
            imgExporter.ExportEvents = new ExportProgressAdapter(ExecuteSite);

            DoExportOperation(imgExporter);
        }

        /// <summary>
        /// Leaves the width and height from the settings in place when the selected writer cannot
        /// be created as a movie writer, reports no format info, or has invalid free-format limits.
        /// Otherwise the document size, clamped to those limits, replaces them on the cloned
        /// options.
        /// </summary>
        private void SetMovieExportSettingsForDetermineFromImageDocument(ExportImageWriterMovieOptions2 movieOptions, ImageExporterOptions options, ImageDocument imageDocument)
        {
            IMovieExportWriter movieWriter = ImageWriterFactory.CreateImageWriter(MovieExportSettings.MovieWriterClsid) as IMovieExportWriter;

            if (movieWriter == null)
                return;

            MovieWriterFormatInfo movieWriterInfo = movieWriter.MovieWriterInfo;

            if (movieWriterInfo == null)
                return;

            MovieWriterFreeVideoInfo freeFormatInfo = movieWriterInfo.FreeFormatLimits;

            if (!freeFormatInfo.IsValid())
                return;

            int width, height;

            if (CalculateVideoInfoFromImageDocument(imageDocument, freeFormatInfo, out width, out height))
            {
                movieOptions.Width = width;
                movieOptions.Height = height;
            }
        }

        /// <summary>
        /// Keeps MovieWriterClsid if it names a movie-category writer; otherwise it is replaced
        /// with the first movie writer in factory order. A null or empty factory list, or one
        /// without a movie writer, leaves the id unchanged.
        /// </summary>
        void InitializeMovieWriters()
        {
            List<ExportImageWriterFactory.ExportImageWriterClassInfo> cis = ImageWriterFactory.GetImageWriters();

            if (cis != null && cis.Count > 0)
            {
                // I did not find a way to make this nice.. did not find FindIndex that takes a predicte
                // and is consistent with FirstOrDefault
                if (!cis.Exists(clsinfo => clsinfo.Clsid == MovieExportSettings.MovieWriterClsid && clsinfo.Category == ExportImageWriterFactory.ImageWriterCategory.Movie)
                    && cis.Exists(clsinfo => clsinfo.Category == ExportImageWriterFactory.ImageWriterCategory.Movie))
                {
                    MovieExportSettings.MovieWriterClsid = cis.Where(clsinfo => clsinfo.Category == ExportImageWriterFactory.ImageWriterCategory.Movie)
                        .FirstOrDefault().Clsid;
                }
            }
        }
        #endregion

        #region IBatchableFunction Members
        /// <summary>
        /// Setting a non-null context also points DestinationFolder at the batch's current output
        /// path; setting null keeps the last folder.
        /// </summary>
        public IBatchInfoBlock BatchContext
        {
            get { return BatchContextCore; }
            set
            {
                BatchContextCore = value;
                if (BatchContext != null)
                    MovieExportSettings.DestinationFolder = BatchContext.CurrentOutputPath;
            }
        }

        public IConsistencyInfo ConsistencyInfo { get; set; }

        /// <summary>
        /// Returns a new general consistency result each time; the settings are not inspected here.
        /// </summary>
        public IConsistencyInfo CheckConsistency()
        {
            return new ConsistencyInfoGeneral();
        }

        /// <summary>
        /// Loads the incoming XML into a separate settings object and copies a fixed set of fields
        /// into the live settings. Fields not listed, DestinationFolder among them, keep their
        /// current values. Writer options are taken only when present, so parameters without them
        /// keep the current ones.
        /// </summary>
        public bool MergeAndApplyParameters(IXStorage parameters)
        {
            string funcName = parameters.GetAttributeValue(FunctionNameXmlAttributeName, string.Empty);

            if (string.IsNullOrEmpty(funcName) || string.Compare(FunctionName, funcName, StringComparison.Ordinal) != 0)
                return false;

            MovieExportSettings newParams = new MovieExportSettings();
            newParams.LoadFromXml(parameters);

            MovieExportSettings.MultiChannelMode = newParams.MultiChannelMode;
            MovieExportSettings.ProcessingMode = newParams.ProcessingMode;
            MovieExportSettings.ResizeMode = newParams.ResizeMode;
            MovieExportSettings.VideoFormatDeterminationMode = newParams.VideoFormatDeterminationMode;
            if (MovieExportSettings.MovieWriterClsid != newParams.MovieWriterClsid)
                MovieExportSettings.MovieWriterClsid = newParams.MovieWriterClsid;
            if (newParams.ImageWriterOptions != null)
                MovieExportSettings.ImageWriterOptions = newParams.ImageWriterOptions;
            MovieExportSettings.SourceFrameDurationMode = newParams.SourceFrameDurationMode;
            MovieExportSettings.SourceFrameDuration90kHz = newParams.SourceFrameDuration90kHz;
            MovieExportSettings.Width = newParams.Width;
            MovieExportSettings.Height = newParams.Height;
            MovieExportSettings.FrameDuration90kHz = newParams.FrameDuration90kHz;
            // The subset is reconciled with the current input document and stored zero-based; when
            // that gives nothing, the subset is cleared.
            SubsetInfo info = CoalesceSubSetDefinition(Input as ImageDocument, newParams.SubsetString);
            if (info != null)
                MovieExportSettings.SubsetString = info.GetStringRepresentation(IndexingMode.ZeroBased);
            else
                MovieExportSettings.SubsetString = string.Empty;

            MovieExportSettings.SubSetSelection = newParams.SubSetSelection;

            return true;
        }

        #endregion

        #region IXPersistable Members
        /// <summary>
        /// Loads straight into the shared settings object, so the loaded values are what
        /// ExecuteCore and CalculateStatistics read.
        /// </summary>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            MovieExportSettings.LoadFromXml(st);
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            MovieExportSettings.SaveToXml(st);
        }
        #endregion
    }
}

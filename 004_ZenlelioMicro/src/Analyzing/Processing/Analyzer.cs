/*
 * Runs a 2D image analysis on an image document as a batchable processing function. ExecuteCore
 * first checks the setting against the image's channels. It then splits the input, and the
 * optional mask, into XYZ sub-images and calls Analyze for each one. Analyze clones the setting,
 * splits the measurement frame and passes each frame part to ExecuteTilesEmbed, which segments
 * tile by tile, keeps the regions FilterRegions accepts, applies conditions, connects, measures
 * and passes the results to a writer chosen by AnalyzerResultSinkType. PreExecuteOverride must run
 * before ExecuteCore to attach the setting to the document, and PostExecuteOverride then copies
 * frame graphics and raises change notifications, while tile size, particle margin and progress
 * live in shared instance fields.
 */
namespace Zenlelio.Micro.Analyzing.Processing
{

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Windows.Media;

    using Zenlelio.Micro.Analyzing.Apl;
    using Zenlelio.Micro.Analyzing.Measurement;
    using Zenlelio.Micro.Analyzing.Regions;
    using Zenlelio.Micro.Data;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Graphics;
    using CyriTix;
    using CyriTix.View;
    using Zenlelio.Micro.Metadata;
    using Zenlelio.Micro.Processing;
    using Zenlelio.Micro.Processing.BatchProcessing;

    using Point = System.Windows.Point;
    using Size = System.Windows.Size;

    /// <summary>
    /// Analyzer function class
    /// </summary>
    [Reflection.Function("Analyzer", "Analyzer function")]
    [ImageProcessing(AffectedImageParts.All, SupportedImageTypes = SupportedImageTypes.Image2d,
        CanProcessMultiBlockImages = false, CanExecuteAsync = false, CanUseDirtyHandling = false, CanProcessInPlace = true, CanProcessRois = false)]
    public class Analyzer : AnalyzerBase, IBatchableFunction
    {
        #region Fields

        private const int MaximumParticleSize = 2048;

        /// <summary>
        /// Byte limit for one untiled plane, compared against width × height × bytes per pixel in
        /// CheckImageSize and CheckImageSize1: 40000 × 40000 at 2 bytes is 3.2e9 and is rejected,
        /// while 20000 × 20000 at 2 bytes is 8e8 and passes.
        /// </summary>
        private const double MaximumImageSizeBytes = 1800000000;     // 1,8e+009

        /// <summary>
        /// Element name used both by SaveToXmlCore and LoadFromXmlCore; the two must agree or a
        /// saved function reloads without its setting.
        /// </summary>
        private const string ImageAnalysisSettingXmlElementName = "ImageAnalysisSetting";

        /// <summary>
        /// ImageAnalysisSetting
        /// </summary>
        private ImageAnalysisSetting imageAnalysisSetting;

        /// <summary>
        /// Byte budget per tile handed to FrameTiles1; only UpdateParticleAndTileSize sets it, and
        /// ExecuteCore calls that once, with the first sub-image.
        /// </summary>
        private long analyzerTileSize;

        /// <summary>
        /// Margin in pixels around each tile, used for tiling and for the offsets and bounds in
        /// ExecuteTilesEmbed and FilterRegions; it is 0 when tiling is off.
        /// </summary>
        private int analyzerParticleSize;

        /// <summary>
        /// Progress maximum, set to the number of sub-images of the current run.
        /// </summary>
        private double progress100;

        /// <summary>
        /// Running progress value; every tile adds its share, and the value is clamped so it never
        /// exceeds progress100.
        /// </summary>
        private double progressTick;

        /// <summary>
        /// Backing field of AnalyzerMode; the mode is tested as bit flags in ExecuteTilesEmbed and
        /// compared directly in UpdateParticleAndTileSize and PreExecuteOverride.
        /// </summary>
        public AnalyzerModes analyzerMode;

        public AnalyzerResultSinkType analyzerResultSinkType;

        /// <summary>
        /// Half of Environment.ProcessorCount, set at the start of every Analyze call and passed to
        /// MeasurerTileCollection; integer division makes it 0 on a single-processor machine.
        /// </summary>
        private int processorCount;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public Analyzer()
        {
            // The framework's own tiling and threading are switched off; the tiling used by this
            // function comes from FrameTiles1 in Analyze.
            this.UseTiling = false;

            this.TileMode = CyriTix.Primitives.Image2dTileMode.FullTiles;
            this.TileSize = 512 * 1024;
            this.MaxThreadCount = 1;
            this.UseDirtyHandling = false;
            this.CanProcessInplace = true;

            // Starting dimension only: assigning ImageAnalysisSetting overwrites it with the
            // setting's accessor dimension, and PreExecuteOverride forces XYZ again before each
            // run.
            this.ProcessingDimension = ImageDimension.Z;

            // By default a run segments and measures, and the results are embedded in the input
            // document.
            this.AnalyzerMode = AnalyzerModes.SegmentAndMeasure;

            this.AnalyzerResultSinkType = AnalyzerResultSinkType.Embed;

            this.Roi = System.Windows.Int32Rect.Empty;

            this.AppendData = false;

        }

        #endregion

        #region Reflection Properties

        [Reflection.FunctionProperty]
        public AnalyzerModes AnalyzerMode
        {
            get
            {
                return this.analyzerMode;
            }

            set
            {
                this.analyzerMode = value;
            }
        }

        /// <summary>
        /// Get or set source sink type: Embedded in image document or physical file.
        /// </summary>
        [Reflection.FunctionProperty]
        public AnalyzerResultSinkType AnalyzerResultSinkType
        {
            get
            {
                return this.analyzerResultSinkType;
            }

            set
            {
                this.analyzerResultSinkType = value;
            }
        }

        /// <summary>
        /// Get or set Roi.
        /// </summary>
        public System.Windows.Int32Rect Roi { get; set; }

        [Reflection.FunctionProperty]
        public string FolderPath { get; set; }

        [Reflection.FunctionProperty]
        public string FileBaseName { get; set; }

        [Reflection.FunctionProperty]
        public bool AppendData { get; set; }

        public TableDocumentCollection TableDocumentCollection { get; set; }

        /// <summary>
        /// Get or set ImageAnalysisSetting.
        /// </summary>
        public ImageAnalysisSetting ImageAnalysisSetting
        {
            // Creates an empty setting on first read, so this getter never returns null and
            // members such as SelectedRegionClass can dereference it directly.
            get
            {
                this.imageAnalysisSetting = this.imageAnalysisSetting ?? new ImageAnalysisSetting();
                return this.imageAnalysisSetting;
            }

            set
            {
                // Assigning the same instance again returns early and keeps the current
                // AnalyzerInstance.
                if (ReferenceEquals(this.imageAnalysisSetting, value))
                {
                    return;
                }

                this.imageAnalysisSetting = value;

                // Read back through the getter, so a null value is replaced by a new default
                // setting before the analyzer is chosen; ias is never null from here on.
                var ias = this.ImageAnalysisSetting;
                // A new analyzer implementation is chosen from the setting on every change of
                // setting, and a missing one throws at once, since no later step can run without
                // it.
                this.AnalyzerInstance = Analyzer2dHelper.GetAnalyzer(ias);
                if (this.AnalyzerInstance == null)
                {
                    throw new InvalidOperationException("AnalyzerInstance must exist");
                }

                // The analyzer's data keeps its own reference to the setting; Analyze later swaps
                // it for a clone and restores it.
                this.AnalyzerInstance.AnalyzerData.ImageAnalysisSetting = ias;
                if (ias != null)
                {
                    // Keeps the processing dimension in line with the setting; ExecuteCore later
                    // throws if the analyzer's and the setting's accessor dimensions differ.
                    this.ProcessingDimension = ias.ImageAccessorDimension;
                }
            }
        }

        #endregion

        public IConsistencyInfo ConsistencyInfo { get; set; }

        internal string[] HistogramImageNames { get; set; }

        internal double[] Thresholds { get; set; }

        /// <summary>
        /// Read through the getter, so the setting behind it is never null.
        /// </summary>
        internal RegionClass SelectedRegionClass
        {
            get { return this.ImageAnalysisSetting.SelectedRegionClass; }
        }

        private long AnalyzerTileSize
        {
            get
            {
                return this.analyzerTileSize;
            }

            set
            {
                this.analyzerTileSize = value;
            }
        }

        private int AnalyzerParticleSize
        {
            get
            {
                return this.analyzerParticleSize;
            }

            set
            {
                this.analyzerParticleSize = value;
            }
        }

        /// <summary>
        /// Set to true by UpdateParticleAndTileSize and passed to MeasurerTileCollection when the
        /// first tile is measured.
        /// </summary>
        internal bool ExecuteMeasureParallel { get; set; }

        /// <summary>
        /// Types of features to be prepared
        /// </summary>
        internal FeaturePrepareType FeaturePrepareType { get; set; }

        public IConsistencyInfo CheckConsistency()
        {
            // Only the phase/channel check is run here, and a failure is reported as an Issue
            // instead of an exception; if the input isn't an ImageDocument, the result has no
            // issues.
            var ret = new ConsistencyInfoGeneral();

            if (this.ImageAnalysisSetting != null && this.Input is ImageDocument)
            {
                var ias = this.ImageAnalysisSetting;

                var isOk = ImageAnalysisSettingHelper.PhaseChannelCheck(
                    ias,
                    ImageAnalysisSettingHelper.GetChannelSettingCollection((ImageDocument)this.Input),
                    null);

                if (!isOk)
                {
                    var checkName = Localizer.Instance.GetString("Analyzer_IssuePhaseCannelMismatch", "PhaseChannelCheck");
                    var checkDescrition = Localizer.Instance.GetString("Analyzer_IssuePhaseCannelMismatchDesc", "PhaseChannelCheck failed");

                    ret.Issues.Add(new Issue(checkName, checkDescrition));
                }
            }

            return ret;
        }

        /// <summary>
        /// Merge and apply the actual parameters from Batch Server.
        /// </summary>
        /// <param name="parameters">Parameters.</param>
        /// <returns>True if apply succeeded, otherwise false.</returns>
        public bool MergeAndApplyParameters(IXStorage parameters)
        {
            // The setting is loaded from the batch parameters through LoadFromXml; the result is
            // always true, even when no setting element was found and the old setting stays.
            this.LoadFromXml(parameters);
            return true;   // allow further persist procedures
        }

        public override IEnumerable<IImage> GetModifiedImages()
        {
            // Only the input image is reported, because embedded results, the setting and frame
            // graphics are written into it; an empty list is returned when there is no input.
            var list = new List<IImage>();

            if (this.Input != null)
            {
                list.Add(this.Input);
            }

            return list;
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Delegates to the analyzer chosen by the ImageAnalysisSetting setter, so a setting
            // must have been assigned before this is called.
            return this.AnalyzerInstance.SupportsInputPixelType(pixelType);
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            if (st == null)
            {
                throw new ArgumentNullException("st");
            }

            // If the storage has no setting element, the current setting stays; otherwise
            // assigning through the property rebuilds AnalyzerInstance.
            var ias = st.LoadElementData<ImageAnalysisSetting>(ImageAnalysisSettingXmlElementName);
            if (ias != null)
            {
                this.ImageAnalysisSetting = ias;
            }
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            if (st == null)
            {
                throw new ArgumentNullException("st");
            }

            // Saved through the getter, so a default setting is written when none was ever
            // assigned.
            st.SaveElementData(ImageAnalysisSettingXmlElementName, this.ImageAnalysisSetting);
        }

        protected override void PreExecuteOverride()
        {
            base.PreExecuteOverride();

            // Forced to XYZ here because ExecuteCore returns without analyzing for any other
            // dimension.
            base.ProcessingDimension = ImageDimension.Z;

            if (this.ImageAnalysisSetting == null)
            {
                var ias = ImageAnalysisSettingHelper.GetDefaultImageAnalysisSetting(this.InputDocument, 1);
                this.ImageAnalysisSetting = ias;
            }

            // Only the Embed sink stores its result and the setting in the input document.
            if (this.AnalyzerResultSinkType == AnalyzerResultSinkType.Embed)
            {
                if (this.AnalyzerMode != AnalyzerModes.MeasureOnly)
                {
                    // Reset Analyzer2dResult only when segmenting even if there is some mistake. 
                    // Because a user doesn't want to lose the segmentation result and 
                    // imageAnalysisSetting of it just by start accidentally measure,
                    // at least a segmentation result should be arrived before measurement.
                    Analyzer2dPersister.ResetAnalyzer2dResult(this.InputDocument);
                }

                // Assigning null first makes the second assignment a change even when the document
                // already holds this same setting instance.
                this.InputDocument.ImageAnalysisSetting = null;
                this.InputDocument.ImageAnalysisSetting = this.ImageAnalysisSetting;
            }
        }

        protected override void PostExecuteOverride()
        {
            base.PostExecuteOverride();

            // With the File sink, the document is left unchanged; the Embed and Table sinks update
            // its graphics and raise change notifications.
            if (this.AnalyzerResultSinkType != AnalyzerResultSinkType.File)
            {
                if (this.InputDocument != null)
                {
                    if (this.ImageAnalysisSetting.GenerateFrameGraphics)
                    {
                        // The outline is taken from a clone of the measure frame, so the copied
                        // elements are separate from the setting's frame.
                        var frame = this.ImageAnalysisSetting.MeasureFrame.Clone() as MeasureFrame;

                        // The Annotation layer is created if it is missing and emptied first, so
                        // repeated runs replace the frame outline instead of adding more copies.
                        var annotationLayer = this.InputDocument.Metadata.Layers.EnsureLayer("Annotation");
                        annotationLayer.Elements.Clear();

                        foreach (var element in frame.GraphicLayer.Elements)
                        {
                            var newElement = element.Clone();
                            annotationLayer.Elements.Add(newElement);
                            // Each copy has its element info removed, a stroke of 1.0 and its
                            // measurement display hidden, so it shows only the outline.
                            newElement.Metadata.ElementInfo = null;

                            newElement.StrokeThickness = 1.0;
                            newElement.IsMeasurementVisible = false;
                        }
                    }

                    // Change notification and the modified flag mark the document as changed after
                    // the run.
                    this.InputDocument.RaiseDataChanged();
                    this.InputDocument.IsModified = true;

                    if (this.ImageAnalysisSetting != null)
                    {
                        this.ImageAnalysisSetting.RaiseDataChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Execute as single processing.
        /// Create accessors and analyze each part.
        /// </summary>
        protected override void ExecuteCore()
        {
            if (InputDocument == null)
            {
                return;
            }

            if (this.ProcessingDimension != ImageDimension.Z)
            {
                // Problem is there aren't any images in the c and t dimension.
                // We know with the processing dimension that the c and t dimensions will not be stacked together.
                // At no time there are more than one c and t imageparts accessable.
                // We have to create a new imagedocuments worth imageparts.
                return;
            }

            // Makes sure an analyzer exists and shares the setting; a dimension mismatch between
            // analyzer and setting throws instead of analyzing with the wrong accessors.
            if (this.ImageAnalysisSetting != null)
            {
                if (this.AnalyzerInstance == null)
                {
                    this.AnalyzerInstance = Analyzer2dHelper.GetAnalyzer(this.ImageAnalysisSetting);
                    if (this.AnalyzerInstance == null)
                    {
                        throw new InvalidOperationException("AnalyzerInstance must exist");
                    }
                }

                if (this.AnalyzerInstance.AnalyzerData.ImageAnalysisSetting == null)
                {
                    this.AnalyzerInstance.AnalyzerData.ImageAnalysisSetting = this.ImageAnalysisSetting;
                }

                if (this.AnalyzerInstance.ImageAccessorDimension != this.ImageAnalysisSetting.ImageAccessorDimension)
                {
                    throw new InvalidOperationException(
                        string.Format("ImageAccessorDimension of the ImageAnalysisSetting and the function must match. [{0}<>{1}]",
                        this.AnalyzerInstance.ImageAccessorDimension, this.ImageAnalysisSetting.ImageAccessorDimension));
                }
            }
            else
            {
                return;
            }

            var inputDoc = this.InputDocument;
            // The input is split into 3D sub-images along XYZ; each one is analyzed in turn, and
            // in Embed mode it gets its own stored result, keyed by its bounds.
            var sia = inputDoc.CreateAccessor().Split3d(this.ProcessingDimension);

            ImageAccessorCollection mia = null;
            if (this.MaskDocument != null)
            {
                mia = this.MaskDocument.CreateAccessor().Split3d(this.ProcessingDimension);
            }

            // Input and mask sub-images are paired by index, so a mask that splits into a
            // different count ends the run without any result.
            if (mia != null && sia.Count != mia.Count)
            {
                return;
            }

            int sicount = sia.Count;
            // One progress unit per sub-image; ExecuteTilesEmbed spreads each unit over its tiles.
            this.progress100 = sicount;
            this.progressTick = 0;
            if (sicount > 0)
            {
                // Tile budget and particle margin are computed once, from the first sub-image's
                // pixel type, and reused for all the others.
                this.UpdateParticleAndTileSize(sia[0]);
            }

            // Get additional channels.
            var additionalChannels = this.AnalyzerInstance.GetAdditionalChannels();

            // The writer in use is kept here so the finally block can collect its tables and close
            // it, even after an exception or a cancellation.
            AnalyzerResultWriterBase analyzerResultWriter = null;

            var analyzeTimer = new StopwatchTracer();

            try
            {
                // Check image analysis setting.
                CheckImageAnalysisSetting(
                    this.ImageAnalysisSetting,
                    ImageAnalysisSettingHelper.GetChannelSettingCollection(this.InputDocument),
                    this.InputDocument,
                    this.MaskDocument,
                    additionalChannels);

                // Get the feature types to be prepared.
                FeaturePrepareType featurePrepareType
                    = ImageAnalysisSettingHelper.GetFeaturePrepareType(this.ImageAnalysisSetting);
                // Stored so that Analyze can pass it on to ExecuteTilesEmbed, which passes it to
                // FilterRegions for frame-touch detection.
                this.FeaturePrepareType = featurePrepareType;

                for (var si = 0; si < sicount; si++)
                {
                    // Cancellation is checked before each sub-image; sub-images already processed
                    // keep their results.
                    bool cp = this.ExecuteSite.CancellationPending;
                    if (cp)
                    {
                        break;
                    }

                    ImageAccessor inputAccessor = sia[si];
                    ImageAccessor maskAccessor = mia != null ? mia[si] : null;

                    switch (this.AnalyzerResultSinkType)
                    {
                        case AnalyzerResultSinkType.Embed:
                            {
                                // Embed uses a new writer per sub-image; its regions, instances,
                                // tables and shapes are stored in the document under the
                                // sub-image's bounds, then the writer is closed and the analyzer
                                // data released.
                                var anresWriter = new AnalyzerResultWriterEmbed();
                                analyzerResultWriter = anresWriter;

                                this.Analyze(inputAccessor, maskAccessor, anresWriter, this.AnalyzerInstance);

                                var anres = new Analyzer2dResult();
                                anres.RegionsCollection = anresWriter.RegionsCollection;
                                anres.RegionInstanceCollection = anresWriter.RegionInstanceCollection;
                                anres.TableDocumentCollection = anresWriter.TableDocumentCollection;
                                anres.ShapesData = anresWriter.GetShapesData(this.ImageAnalysisSetting);

                                // Stored by sub-image bounds; a later measure-only run looks
                                // results up again through GetAnalyzer2dResult by bounds.
                                Analyzer2dPersister.SetAnalyzer2dResult(this.InputDocument, "ImageAnalysis:1", inputAccessor.Bounds, anres);

                                anresWriter.Close();
                                this.AnalyzerInstance.AnalyzerData.Dispose();
                            }

                            break;

                        case AnalyzerResultSinkType.File:
                            {
                                // File and Table writers are created only for the first sub-image,
                                // so every sub-image writes into the same writer; AppendData is
                                // passed on to it.
                                if (si == 0)
                                {
                                    analyzerResultWriter = new AnalyzerResultWriterFile(
                                        this.ImageAnalysisSetting, this.InputDocument, this.FolderPath, this.FileBaseName, this.AppendData);
                                }

                                this.Analyze(inputAccessor, maskAccessor, analyzerResultWriter, this.AnalyzerInstance);

                                this.AnalyzerInstance.AnalyzerData.Dispose();
                            }

                            break;

                        case AnalyzerResultSinkType.Table:
                            {
                                if (si == 0)
                                {
                                    analyzerResultWriter = new AnalyzerResultWriterTable(
                                        this.ImageAnalysisSetting, this.InputDocument, this.FileBaseName, this.AppendData);
                                }

                                this.Analyze(inputAccessor, maskAccessor, analyzerResultWriter, this.AnalyzerInstance);

                                this.AnalyzerInstance.AnalyzerData.Dispose();
                            }

                            break;
                    }

                    // The analyzer is reset between sub-images and given the shared setting again
                    // before the next one starts.
                    this.AnalyzerInstance.Reset();
                    this.AnalyzerInstance.AnalyzerData.ImageAnalysisSetting = this.ImageAnalysisSetting;
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (analyzerResultWriter != null)
                {
                    // A Table writer's documents replace the contents of TableDocumentCollection,
                    // so that property must be set before a run with the Table sink.
                    var anresWriterTable = analyzerResultWriter as AnalyzerResultWriterTable;
                    if (anresWriterTable != null)
                    {
                        this.TableDocumentCollection.Clear();
                        foreach (var kvp in anresWriterTable.TableDocuments)
                        {
                            this.TableDocumentCollection.Add(kvp.Value);
                            kvp.Value.RaiseDataChanged();
                        }
                    }

                    analyzerResultWriter.Close();
                }
            }

            // Prints the total analysis time for all sub-images to the console.
            Console.WriteLine(analyzeTimer.StopMessage("Analyze"));
        }

        #region Methods

        public static void CheckImageSize(
            ImageAnalysisSetting ias,
            ImageAccessor inputSub,
            ImageAccessor maskSub)
        {
            // Any tiling mode skips the check; only a run with NoTiling is limited by
            // MaximumImageSizeBytes.
            if (ias.TilingMode != ImageAnalysisTilingMode.NoTiling)
            {
                return;
            }
            // Cast to long before multiplying, because 50000 × 50000 (2.5e9) would overflow int;
            // the input counts bytes of a single component of its pixel type.
            long byte2dCount = (long)inputSub.Bounds.SizeX * inputSub.Bounds.SizeY;
            int bytesPerPixel = PixelHelper.GetBytesPerPixel(PixelHelper.GetComponentPixelType(inputSub.PixelType));
            byte2dCount *= bytesPerPixel;
            bool error = byte2dCount > MaximumImageSizeBytes;
            if (error)
            {
                var key = "ImageAnalysisWizard_RunImageBytesSizeCheck";
                var defaultValue = @"Please use the tiling mode.";
                var msg = Localizer.Instance.GetStringFormat(key, defaultValue);
                throw new ImageProcessingParameterException("Analyzer", "Analyzer", msg);
            }

            // The mask is checked against the same limit but with the bytes of its whole pixel
            // type, not of one component.
            if (maskSub != null)
            {
                byte2dCount = (long)maskSub.Bounds.SizeX * maskSub.Bounds.SizeY;
                bytesPerPixel = PixelHelper.GetBytesPerPixel(maskSub.PixelType);
                byte2dCount *= bytesPerPixel;
                error = byte2dCount > MaximumImageSizeBytes;
                if (error)
                {
                    var key = "ImageAnalysisWizard_RunImageBytesSizeMaskCheck";
                    var defaultValue = @"Please use the tiling mode.";
                    var msg = Localizer.Instance.GetStringFormat(key, defaultValue);
                    throw new ImageProcessingParameterException("Analyzer", "Analyzer", msg);
                }
            }
        }

        private static void CheckImageSize1(
            ImageAnalysisSetting ias,
            System.Windows.Int32Rect roi,
            CyriTix.PixelType pixelType)
        {
            // Same limit as CheckImageSize, applied to the region of one frame's tiles; Analyze
            // calls it with frameTiles.Roi before that frame is segmented.
            if (ias.TilingMode != ImageAnalysisTilingMode.NoTiling)
            {
                return;
            }
            long byte2dCount = (long)roi.Width * roi.Height;
            int bytesPerPixel = PixelHelper.GetBytesPerPixel(PixelHelper.GetComponentPixelType(pixelType));
            byte2dCount *= bytesPerPixel;
            bool error = byte2dCount > MaximumImageSizeBytes;
            if (error)
            {
                var key = "ImageAnalysisWizard_RunImageBytesSizeCheck";
                var defaultValue = @"Please use the tiling mode.";
                var msg = Localizer.Instance.GetStringFormat(key, defaultValue);
                throw new ImageProcessingParameterException("Analyzer", "Analyzer", msg);
            }
        }

        /// <summary>
        /// Check the ImageAnalysisSetting to the image channels and masks.
        /// </summary>
        /// <param name="ias">ImageAnalysisSetting.</param>
        public static void CheckImageAnalysisSetting(ImageAnalysisSetting ias, ChannelSettingCollection imageChannels, ImageDocument inputDocument, ImageDocument maskDocument, List<Regions.ImageChannelInformation> additionalChannels)
        {
            bool isPhaseOk, isMaskOk;
            // First check: the setting's phases against the image channels and, if there is a
            // mask, against the mask; when the combined check fails, the two flags choose which
            // message is thrown, and if neither branch matches, the method goes on to the next
            // checks.
            bool isOk = ImageAnalysisSettingHelper.PhaseChannelCheck(ias, imageChannels, maskDocument, out isPhaseOk, out isMaskOk);

            if (!isOk)
            {
                if (isPhaseOk)
                {
                    var rias = ias;

                    string checkChannelNames;
                    int cc = ImageAnalysisSettingHelper.GetChannelNames(rias, out checkChannelNames);

                    string realChannelNames;
                    ImageAnalysisSettingHelper.GetChannelNamesString(imageChannels, out realChannelNames);

                    string key = string.Empty;
                    // Singular or plural message key, depending on how many channel names were
                    // collected; one name uses the singular key.
                    if (cc <= 1)
                    {
                        key = "ImageAnalysisWizard_RunImageChannelCheck";
                    }
                    else
                    {
                        key = "ImageAnalysisWizard_RunImageChannelsCheck";
                    }
                    var defaultValue = @"The channels {0} don't exist in the image (Channels {1}). Please modify.";
                    var msg = Localizer.Instance.GetStringFormat(key, defaultValue, checkChannelNames, realChannelNames);

                    throw new ImageProcessingParameterException("Analyzer", "Analyzer", msg);
                }
                else if (isMaskOk && maskDocument != null)
                {
                    var rias = ias;

                    string regionClassNames;
                    int cc = ImageAnalysisSettingHelper.GetSingleRegionClassNames(rias, out regionClassNames);

                    string realChannelNames;
                    ImageAnalysisSettingHelper.GetChannelNamesString(maskDocument, out realChannelNames);

                    string key = string.Empty;
                    if (cc <= 1)
                    {
                        key = "ImageAnalysisWizard_RunMaskImageChannelCheck";
                    }
                    else
                    {
                        key = "ImageAnalysisWizard_RunMaskImageChannelsCheck";
                    }
                    var defaultValue = @"The channels {0} does not exist in the mask image (Channel {1}). Please modify.";
                    var msg = Localizer.Instance.GetStringFormat(key, defaultValue, regionClassNames, realChannelNames);

                    throw new ImageProcessingParameterException("Analyzer", "Analyzer", msg);
                }
            }

            // Second check: every channel named in a condition must exist in the input document;
            // the first missing channel is reported.
            string badChannelName;
            var ccs = ImageAnalysisSettingHelper.ImagesChannelOfConditionsCheck(ias, inputDocument, out badChannelName);
            if (!ccs)
            {
                string realChannelNames;
                ImageAnalysisSettingHelper.GetChannelNamesString(imageChannels, out realChannelNames);

                var key = "ImageAnalysisWizard_RunImageChannelConditionCheck";
                var defaultValue = @"The channel {0} doesn't exist in the image (Channels {1}). Please modify.";
                var msg = Localizer.Instance.GetStringFormat(key, defaultValue, badChannelName, realChannelNames);

                throw new ImageProcessingParameterException("Analyzer", "Analyzer", msg);
            }

            // Third check: channels used by features, counting the analyzer's additional channels,
            // so features on those channels are not rejected as missing.
            List<Regions.ImageChannelInformation> imageChannelInformations
                = Regions.ImageChannelInformation.GetImageChannelInformations(inputDocument, additionalChannels);
            bool isValid = ImageAnalysisSettingHelper.ImagesChannelOfFeaturesCheck(ias, imageChannelInformations, out badChannelName);
            if (!isValid)
            {
                string realChannelNames;
                ImageAnalysisSettingHelper.GetChannelNamesString(imageChannels, out realChannelNames);

                var key = "ImageAnalysisWizard_RunImageChannelFeatureCheck";
                var defaultValue = @"The channel {0} doesn't exist in the image (Channels {1}). Please modify.";
                var msg = Localizer.Instance.GetStringFormat(key, defaultValue, badChannelName, realChannelNames);

                throw new ImageProcessingParameterException("Analyzer", "Analyzer", msg);
            }
        }

        internal void UpdateParticleAndTileSize(ImageAccessor subImage)
        {
            this.ExecuteMeasureParallel = true;

            ImageAnalysisTilingMode ias_tilingMode 
                = this.ImageAnalysisSetting.TilingMode;

            // MeasureOnly takes the NoTiling branch whatever tiling mode the setting holds.
            if (this.AnalyzerMode == AnalyzerModes.MeasureOnly)
            {
                ias_tilingMode = ImageAnalysisTilingMode.NoTiling;
            }

            switch (ias_tilingMode)
            {
                case ImageAnalysisTilingMode.NoTiling:
                    // When tiling is off, the budget is 16 GiB (17,179,869,184 bytes) and no
                    // particle margin is used.
                    this.AnalyzerTileSize = 16L * 1024 * 1024 * 1024;
                    this.AnalyzerParticleSize = 0;
                    break;
                case ImageAnalysisTilingMode.Tiling:
                    // Minimizing a tile size wrongly chosen by rounding the image size.
                    var tileSize = this.ImageAnalysisSetting.TileSize;
                    // Side lengths below 1000 pixels are raised to 1000.
                    if (tileSize < 1000)
                    {
                        tileSize = 1000;
                    }

                    var maxParticleSize = this.ImageAnalysisSetting.MaxParticleSize;
                    // Rounds the maximum particle size to the nearest integer: 40.6 + 0.5 = 41.1,
                    // cast to 41.
                    this.AnalyzerParticleSize = (int)(maxParticleSize + 0.5);

                    // The budget is a square tile's area times the bytes of one component,
                    // multiplied as long: 2000 × 2000 at 2 bytes gives 8,000,000.
                    this.AnalyzerTileSize = (long)tileSize * tileSize *
                        PixelHelper.GetBytesPerPixel(PixelHelper.GetComponentPixelType(subImage.PixelType));

                    // Example: particle size 41 gives 41 / 2 + 1 = 21, then Min(2000 / 4, 21) = 21
                    // and Max(1, 21) = 21; a particle size of 0 gives 1, and a tile side of 1000
                    // caps the margin at 250.
                    this.AnalyzerParticleSize = this.AnalyzerParticleSize / 2 + 1;  // 1.0 widths away from inner frame
                    this.AnalyzerParticleSize = Math.Min(tileSize / 4, this.AnalyzerParticleSize);
                    this.AnalyzerParticleSize = Math.Max(1, this.AnalyzerParticleSize);
                    break;
                // TilingDefault keeps both values as they were before, which is 0 on a new
                // instance.
                case ImageAnalysisTilingMode.TilingDefault:
                    break;
                default:
                    break;
            }
        }

        internal void Analyze(
            ImageAccessor inputSubImage,
            ImageAccessor maskSubImage,
            AnalyzerResultWriterBase analyzerResultWriter,
            IAnalyzer2d analyzerInstance,
            bool disableCondition = false,
            bool isInteractive = false)
        {
            this.processorCount = Environment.ProcessorCount / 2;

            #region Analyze

            // One adder collects the regions of every frame part and tile of this sub-image.
            var regionsAdder = new RegionsAdder();

            var sis = inputSubImage.CreateAccessor(inputSubImage.Bounds);
            sis.CorrectBounds(true, true);

            // The sub-image's rectangle, used as the default frame and passed to Split and
            // FrameTiles1.
            var rnsis = sis.Bounds.GetRoi();

            var iasOrg = analyzerInstance.AnalyzerData.ImageAnalysisSetting;

            // The analyzer works on a clone during this call; iasOrg is restored on the analyzer
            // at the end and is still passed to ExecuteTilesEmbed for accumulation.
            var ias1 = iasOrg.Clone() as ImageAnalysisSetting;

            analyzerInstance.AnalyzerData.ImageAnalysisSetting = ias1;

            var mfOrg = ias1.MeasureFrame;
            // An empty frame Roi means the whole sub-image is measured.
            if (mfOrg.Roi.IsEmpty)
            {
                // Ensure the rect.

                mfOrg.Roi = rnsis;
            }

            // The frame is split relative to the sub-image, and each part is tiled and analyzed on
            // its own below.
            var mfs = mfOrg.Split(rnsis, true);
            var analyzingArea = mfOrg.AreaOfAllFrames;              // Save mfOrg analyzing area because it is set 0 at "merging" when the analysis step is interactive.

            if (ias1.AnalysisStepCollection.ExistInteractiveSegmentationStep && this.AnalyzerMode == AnalyzerModes.MeasureOnly)
            {
                // measure only with interactive segmenter -> split subrect to loose hope because the complete subrect is in framehope

                mfOrg.Clear();
                mfs = mfOrg.Split(rnsis, true);

                // Clear resets the area, so the saved area of all frames is written back to the
                // frame and to every new part.
                mfOrg.AreaOfAllFrames = analyzingArea;
                foreach (var mfItem in mfs)
                {
                    mfItem.AreaOfAllFrames = analyzingArea;
                }
            }

            // The analyzer's own measure frame also receives the saved area of all frames.
            analyzerInstance.AnalyzerData.MeasureFrame.AreaOfAllFrames = analyzingArea;
            // Normal runs loop over the parts, possibly none; only an interactive run with no
            // parts falls back to a single FrameTiles1 on the whole frame.
            if (!isInteractive || mfs.Count != 0)
            {
                foreach (var mf in mfs)
                {
                    bool cp = this.ExecuteSite.CancellationPending;
                    if (cp)
                    {
                        break;
                    }

                    // Each part is tiled with the budget and margin from
                    // UpdateParticleAndTileSize, and its tile region is size-checked before any
                    // segmentation.
                    var frameTiles = new FrameTiles1(mf, rnsis, this.AnalyzerTileSize, this.AnalyzerParticleSize, isInteractive);

                    CheckImageSize1(ias1, frameTiles.Roi, inputSubImage.PixelType);

                    this.ExecuteTilesEmbed(inputSubImage, maskSubImage, frameTiles, regionsAdder, analyzerResultWriter, analyzerInstance,
                        this.AnalyzerParticleSize, this.AnalyzerMode, this.FeaturePrepareType, disableCondition, isInteractive, iasOrg);
                }
            }
            else
            {
                // measure only on large image part measure frame

                var frameTiles = new FrameTiles1(mfOrg, rnsis, this.AnalyzerTileSize, this.AnalyzerParticleSize, isInteractive);

                this.ExecuteTilesEmbed(inputSubImage, maskSubImage, frameTiles, regionsAdder, analyzerResultWriter, analyzerInstance,
                    this.AnalyzerParticleSize, this.AnalyzerMode, this.FeaturePrepareType, disableCondition, isInteractive, iasOrg);
            }

            // Releases the analyzer data of this sub-image and puts back the setting that was in
            // place before the clone.
            analyzerInstance.AnalyzerData.Dispose();

            analyzerInstance.AnalyzerData.ImageAnalysisSetting = iasOrg;

            #endregion Analyze
        }

        /// <summary>
        /// AnalyzerResultSinkType.Embed
        /// </summary>
        private void ExecuteTilesEmbed(
            ImageAccessor inputSubImage,
            ImageAccessor maskSubImage,

            FrameTiles1 frameTiles,
            RegionsAdder regionsAdder,
            AnalyzerResultWriterBase analyzerResultWriter,

            IAnalyzer2d analyzerInstance,
            int analyzerParticleSize,
            AnalyzerModes analyzerMode,
            FeaturePrepareType featurePrepareType,
            bool disableCondition,
            bool isInteractive,
            ImageAnalysisSetting iasOrg)
        {
            // The cloned setting installed by Analyze; its measure frame is changed per tile
            // below.
            var contouringRough = analyzerInstance.AnalyzerData.ImageAnalysisSetting;
            bool handleFrameTouch = true;
            // For the whole-image segmenter source, regions are never filtered by tile or frame
            // position.
            if (contouringRough.ScriptDescription.SegmenterSource == "SegmenterBuiltinWholeImage")
            {
                handleFrameTouch = false;
            }

            // The mode is tested as bit flags, so a mode containing both bits segments and then
            // measures each tile.
            var isAnanlyze = (analyzerMode & AnalyzerModes.SegmentOnly) != 0;
            var isMeasure = (analyzerMode & AnalyzerModes.MeasureOnly) != 0;

            // The writer's kind decides how results are accumulated and when they are written:
            // File and Table writers also get writes per tile, other writers only one write at the
            // end.
            var afw0 = analyzerResultWriter as AnalyzerResultWriterFile;
            bool isAfw0 = false;
            if (afw0 != null)
            {
                isAfw0 = true;
            }

            var atw = analyzerResultWriter as AnalyzerResultWriterTable;
            bool isAtw = false;
            if (atw != null)
            {
                isAtw = true;
            }

            // measure tiles preparation
            var measure = analyzerInstance.AnalyzerData.Measure;
            // The measurer uses the cloned setting and takes its scale from the input sub-image.
            measure.ImageAnalysisSetting = contouringRough;
            measure.SetScale(inputSubImage);
            MeasurerTileCollection measureTiles = null;

            var mf = frameTiles.MeasureFrame;

            // Strip tracking: ma_y0 is the first tile's height, ma_y0stMi the first tile's Y, and
            // ma_y0wiMi the Y where the current strip began.
            var ma_y0 = 0;
            var ma_y0stMi = 0;
            var ma_y0wiMi = 0;

            // dba starts as a copy of the sub-image bounds; nsiScl is moved onto each tile, and
            // msiScl serves for MakeSpace over finished strips.
            var dba = inputSubImage.Bounds.Clone();
            var nsiScl = inputSubImage.CreateAccessor(dba);
            var msiScl = inputSubImage.CreateAccessor(dba);

            var tiles = frameTiles.GetTiles();
            // Each tile adds progress10, so one frame part's tiles add 1 in total; 4 tiles add
            // 0.25 each.
            double progress10 = 1d;
            if (tiles.Count > 0)
            {
                progress10 = 1.0 / tiles.Count;
            }

            // An interactive run without tiles segments the frame Roi once, with no frame harp, to
            // obtain region classes; the loop then doesn't run, so only the final write of the
            // empty adder follows.
            if (isInteractive && tiles.Count == 0)
            {
                // Interactive Measure

                mf.FrameHarp = null;

                var roi = mf.Roi;
                int frxx = roi.X;
                int fryy = roi.Y;
                int frww = roi.Width;
                int frhh = roi.Height;

                nsiScl.Bounds.StartX = frxx;
                nsiScl.Bounds.StartY = fryy;
                nsiScl.Bounds.SizeX = frww;
                nsiScl.Bounds.SizeY = frhh;

                var ap2 = new Analyzer2dParameter();
                ap2.InputImageAccessor = nsiScl;
                ap2.InputMaskImageAccessor = maskSubImage;
                ap2.Roi = new System.Windows.Int32Rect(frxx, fryy, frww, frhh);
                ap2.ParticleSize = analyzerParticleSize;

                analyzerInstance.AnalyzerData.ImageAnalysisSetting.MeasureFrame = mf;
                analyzerInstance.AnalyzerData.Measure.IntensityCollection.Clear();

                var successSegment = analyzerInstance.Segment(ap2, isInteractive, true); // get RegionClasses
            }

            for (var tiIter = 0; tiIter < tiles.Count; tiIter++)						        // process each frame
            {
                var analyzeTimerTile = new StopwatchTracer();

                bool cp = this.ExecuteSite.CancellationPending;
                if (cp)
                {
                    break;
                }

                // Clamped so that progress reported across several frame parts never exceeds
                // progress100.
                this.progressTick += progress10;
                this.progressTick = Math.Min(this.progressTick, this.progress100);
                this.ExecuteSite.SetProgress(this.progressTick, this.progress100, null);

                var ftile = tiles[tiIter];

                var ti = ftile.ImageTile;

                // The frame gets this tile's chord harp before segmentation and filtering use it.
                mf.FrameHarp = ftile.ChordHarp;

                // tile offset for segmentation parameter
                var frxx = ti.Rect.X;
                var fryy = ti.Rect.Y;
                var frww = ti.Rect.Width;
                var frhh = ti.Rect.Height;

                // tile offset for measuremen
                var nsis_dx0 = frxx - analyzerParticleSize - ftile.ClipRect.X;
                // Translate(nsis_dx0, nsis_iy0) and its negative move regions between tile and
                // measurement coordinates; tile X 1000, margin 21 and clip X 0 give nsis_dx0 =
                // 979.
                var nsis_iy0 = fryy - analyzerParticleSize - ftile.ClipRect.Y;

                // The first tile starts the first strip at its own Y and sets the strip height
                // test.
                if (tiIter == 0)
                {
                    ma_y0 = frhh;
                    ma_y0stMi = fryy;          // Begin of Y-Strips
                    ma_y0wiMi = fryy;
                }
                else
                {
                    int here = fryy - ma_y0wiMi;
                    // When a tile starts more than three first-tile heights below the current
                    // strip start, MakeSpace(2) is called on an accessor from the sub-image start,
                    // and the strip start moves to this tile; with height 1000 from Y 0, a tile at
                    // Y 4000 triggers with SizeY 0, and then a tile at Y 8000 triggers with SizeY
                    // 4000.
                    if (here > 3 * ma_y0)
                    {
                        dba.SizeY = ma_y0wiMi - ma_y0stMi;

                        ImageAccessor area1 = msiScl.CreateAccessor(dba);
                        area1.MakeSpace(2);

                        ma_y0wiMi = fryy;
                    }
                }

                // The reusable accessor is moved onto the current tile, and the same rectangle is
                // given as the segmentation Roi.
                nsiScl.Bounds.StartX = frxx;
                nsiScl.Bounds.StartY = fryy;
                nsiScl.Bounds.SizeX = frww;
                nsiScl.Bounds.SizeY = frhh;

                Analyzer2dParameter ap = new Analyzer2dParameter();
                ap.InputImageAccessor = nsiScl;
                ap.InputMaskImageAccessor = maskSubImage;
                ap.Roi = new System.Windows.Int32Rect(frxx, fryy, frww, frhh);
                ap.ParticleSize = analyzerParticleSize;

                // Set again for every tile because the frame's harp changes with each tile.
                analyzerInstance.AnalyzerData.ImageAnalysisSetting.MeasureFrame = mf;
                // Intensities from the previous tile are cleared before this tile is segmented or
                // measured.
                analyzerInstance.AnalyzerData.Measure.IntensityCollection.Clear();
                if (isAnanlyze)
                {
                    bool successSegment = analyzerInstance.Segment(ap, isInteractive, true);
                    if (!successSegment)
                    {
                        // A tile whose segmentation fails is skipped completely: nothing is
                        // accumulated, measured or written for it.
                        continue; 
                    }

                    if (handleFrameTouch)
                    {
                        ap.RegionsCollection = FilterRegions(
                            ap.RegionsCollection, ftile, contouringRough, analyzerParticleSize, featurePrepareType);
                    }

                    // Success!
                    if (tiles.Count == 1)
                    {
                        // With a single tile, the frame's own AnalyzeRegion, shifted by the
                        // negative offset, is added to the class whose source is the measure
                        // frame, classified with that class's ID, and the image size is set to the
                        // tile size.
                        var rc = ImageAnalysisSettingHelper.GetRegionClassAtSegmentSourceType(iasOrg, SegmentSourceType.MeasureFrame);
                        if (rc != null)
                        {
                            var rcs = ap.RegionsCollection[rc.Name];
                            if (rcs != null)
                            {
                                mf.AnalyzeRegion.Translate(-nsis_dx0, -nsis_iy0);
                                rcs.Add(mf.AnalyzeRegion);
                                var id = rc.ID;
                                Regions2dOperations.Classify(rcs, id);

                                ap.RegionsCollection.SetImageSize(frww, frhh);
                            }
                        }
                    }
                    else
                    {
                        if (handleFrameTouch)
                        {
                            ap.RegionsCollection = FilterRegions(
                                ap.RegionsCollection, ftile, contouringRough, analyzerParticleSize, featurePrepareType);
                        }
                    }

                    // With conditions, regions move into measurement coordinates for
                    // ApplyCondition (with a matching chord offset), are renumbered, moved back
                    // for Connect and moved out again; without conditions they are only renumbered
                    // and connected, and both ways they end shifted by the tile offset.
                    if (!disableCondition)
                    {
                        ap.RegionsCollection.Translate(nsis_dx0, nsis_iy0);
                        analyzerInstance.AnalyzerData.Measure.SetChordOffset(-nsis_dx0, -nsis_iy0);
                        analyzerInstance.ApplyCondition(ap, ConditionMode.Apply);

                        ap.RegionsCollection.ReassignIDs();

                        ap.RegionsCollection.Translate(-nsis_dx0, -nsis_iy0);
                        analyzerInstance.Connect(ap);
                        ap.RegionsCollection.Translate(nsis_dx0, nsis_iy0);
                    }
                    else
                    {
                        ap.RegionsCollection.ReassignIDs();
                        analyzerInstance.Connect(ap);
                        ap.RegionsCollection.Translate(nsis_dx0, nsis_iy0);
                    }

                    // Set embedded Result handling.
                    if (isAfw0)
                    {
                        // Do not accumulate because the analysis result was stored into database.
                        // We have only one time writing.
                        regionsAdder.DisableAccumulate = true;
                        regionsAdder.Accumulate(iasOrg, ap.RegionsCollection, ap.RegionInstanceCollection);
                    }
                    else if (isAtw)
                    {
                        // Measure result was accumulateMeasureStat and stored to node table within this process.
                        regionsAdder.DisableAccumulate = true;
                        regionsAdder.Accumulate(iasOrg, ap.RegionsCollection, ap.RegionInstanceCollection);
                    }
                    else
                    {
                        // Accumulate regions and measure result to write result later.
                        regionsAdder.Accumulate(iasOrg, ap.RegionsCollection, ap.RegionInstanceCollection);
                    }
                }
                else
                {
                    // Measure-only path: no segmentation runs, and the regions stored in the
                    // document for these bounds are loaded when there are any.
                    analyzerInstance.AnalyzerData.SetImageSize(nsiScl);

                    // Get an existing analysis result.
                    var id = nsiScl.Container as ImageDocument;
                    var analyzer2dResult = Analyzer2dPersister.GetAnalyzer2dResult(id, nsiScl.Bounds);
                    if (analyzer2dResult != null)
                    {
                        ap.RegionsCollection = analyzer2dResult.RegionsCollection;
                    }

                    ap.RegionsCollection.SetImageSize(frww, frhh);

                    // EnsureFeatureImages is called before Connect, as Segment is not run on this
                    // path.
                    Analyzer2dHelper.EnsureFeatureImages(analyzerInstance.AnalyzerData, ap);

                    analyzerInstance.Connect(ap);

                    regionsAdder.Accumulate(iasOrg, ap.RegionsCollection, ap.RegionInstanceCollection);
                }

                // Doing a measure.
                if (isMeasure)
                {
                    // The measurer collection is built on the first measured tile, reused for the
                    // later tiles, and reset after the loop.
                    if (measureTiles == null)
                    {
                        measureTiles = new MeasurerTileCollection(measure, this.ExecuteMeasureParallel, this.processorCount);
                    }

                    // Instances are measured with the negative tile offset against the analyzer's
                    // images, and their statistics are added to the adder.
                    measureTiles.Measure(ap.RegionInstanceCollection, -nsis_dx0, -nsis_iy0, analyzerInstance.AnalyzerData.Images);

                    regionsAdder.AccumulateMeasureStatistic(ap.RegionInstanceCollection);

                    // File and Table writers receive each tile's results immediately, as write
                    // step 1.
                    if (isAfw0)
                    {
                        analyzerResultWriter.Write(analyzerInstance.AnalyzerData, ap.RegionInstanceCollection, ap.RegionsCollection, 1);
                    }

                    if (isAtw)
                    {
                        analyzerResultWriter.Write(analyzerInstance.AnalyzerData, ap.RegionInstanceCollection, ap.RegionsCollection, 1);
                    }
                }

                DebugTracer.WriteLine(analyzeTimerTile.StopMessage("Analyze Tile") + " " + tiIter + "/" + tiles.Count);
            }

            // Final write: File and Table writers get the accumulated results as step 2, and only
            // when measuring; other writers always get the accumulated regions, with analyzer data
            // only when measuring.
            if (isAfw0)
            {
                if (isMeasure)
                {
                    analyzerResultWriter.Write(analyzerInstance.AnalyzerData, regionsAdder.RegionInstanceCollection, regionsAdder.RegionsCollection, 2);
                }
            }
            else if (isAtw)
            {
                if (isMeasure)
                {
                    analyzerResultWriter.Write(analyzerInstance.AnalyzerData, regionsAdder.RegionInstanceCollection, regionsAdder.RegionsCollection, 2);
                }
            }
            else
            {
                if (isMeasure)
                {
                    analyzerResultWriter.Write(analyzerInstance.AnalyzerData, regionsAdder.RegionInstanceCollection, regionsAdder.RegionsCollection);
                }
                else
                {
                    analyzerResultWriter.Write(null, regionsAdder.RegionInstanceCollection, regionsAdder.RegionsCollection);
                }
            }

            if (measureTiles != null)
            {
                measureTiles.Reset();
            }
        }

        #endregion Methods

        /// <summary>
        /// Filter Regions to touched regions.
        /// </summary>
        private static Regions2dCollection FilterRegions(Regions2dCollection regsCollSrc,
            FrameTile1 ftile, ImageAnalysisSetting ias, int particleSize, FeaturePrepareType featurePrepareType)
        {
            // Builds a new collection with one empty Regions2d per source class (same ID and
            // Name), fills it with the regions that pass the tile and frame tests, and copies the
            // image size; null entries are skipped.
            Regions2dCollection regsCollDst = new Regions2dCollection();

            foreach (var regsSrc in regsCollSrc)
            {
                if (regsSrc != null)
                {
                    var regsDst = new Regions2d();
                    regsDst.ID = regsSrc.ID;
                    regsDst.Name = regsSrc.Name;
                    regsCollDst.AddOrReplace(regsDst);

                    // isSubClass is set when two parent lookups starting from the region's ID end
                    // at a class with a non-zero ID; such regions get no margin in the filter.
                    var rc = ias.GetRegionClassParent(regsSrc.ID);
                    var rcParent = ias.GetRegionClassParent(rc.ID);
                    var isSubClass = false;
                    if (rcParent.ID != 0)
                    {
                        // The region is new and lost this information.
                        isSubClass = true;
                    }

                    FilterRegions(regsDst, regsSrc, ftile, particleSize, isSubClass, ias.MeasureFrame, featurePrepareType);
                    regsDst.SetImageSize(regsSrc.ImageWidth, regsSrc.ImageHeight);
                }
            }

            return regsCollDst;
        }

        /// <summary>
        /// Filter Regions by their BoundingRect.
        /// </summary>
        private static void FilterRegions(
            Regions2d regsDst,
            Regions2d regsSrc,
            FrameTile1 ftile,
            int particleSize,
            bool isSubClass,
            MeasureFrame measureFrame,
            FeaturePrepareType featurePrepareType)
        {
            CyriTix.Primitives.AnalysisImageTile ti = ftile.ImageTile;

            ChordListHarp contourHarpFraming = null;
            ChordListHarp harpIn = null;

            // Touch detection comes from the prepared feature types, while the inside options come
            // from the measure frame.
            var isFrameTouched = (featurePrepareType & FeaturePrepareType.IsFrameTouched) != 0;
            var isFrameInsideOnly = measureFrame.IsFrameInsideOnly;
            var isFrameInsideOn = measureFrame.IsFrameInsideOn;

            // If an inside option is on but the tile has no inner harp, or the contour harp is
            // needed but missing, the method returns and this class stays empty.
            if (isFrameInsideOn)
            {
                // ok so we have a frame inside option
                // check if the frame preparation is set
                harpIn = ftile.ChordHarpInside;

                if (harpIn == null)
                {
                    return;
                }
            }

            if (isFrameInsideOnly || isFrameTouched)
            {
                contourHarpFraming = ftile.ContourHarp;

                if (contourHarpFraming == null)
                {
                    return;
                }
            }

            int particleSize2 = particleSize;
            if (isSubClass)
            {
                particleSize2 = 0;
            }

            var leftOffset = 0;
            var upperOffset = 0;
            // The margin is doubled for the lower bound, so particleSize 21 gives 42; tiles in the
            // first column or row get no lower bound on that side.
            particleSize2 *= 2;
            if (ti.IndexY > 0 && ti.IndexX > 0)
            {
                leftOffset = particleSize2;
                upperOffset = particleSize2;
            }
            else if (ti.IndexY == 0 && ti.IndexX > 0)
            {
                leftOffset = particleSize2;
                upperOffset = 0;
            }
            else if (ti.IndexY > 0 && ti.IndexX == 0)
            {
                leftOffset = 0;
                upperOffset = particleSize2;
            }
            else if (ti.IndexY == 0 && ti.IndexX == 0)
            {
                leftOffset = 0;
                upperOffset = 0;
            }

            // Upper bounds are the tile size plus twice particleSize, not the zeroed sub-class
            // value: width 1000 with margin 21 gives 1042.
            var rghw = ti.Rect.Width + 2 * particleSize;
            var rghh = ti.Rect.Height + 2 * particleSize;

            // When this holds, both upper bounds grow by one pixel.
            var isLower = (ti.IndexX == ti.CountX - 1) || (ti.IndexY == ti.CountY - 1);
            if (isLower)
            {
                rghw++;
                rghh++;
            }

            var regsSrcList = regsSrc.Regions;
            var regsSrcCount = regsSrcList.Count;
            for (var regsSrcIter = 0; regsSrcIter < regsSrcCount; regsSrcIter++)
            {
                var regSrc = regsSrcList[regsSrcIter];
                int xx, yy, ww, hh;
                regSrc.GetBoundingRectangle(out xx, out yy, out ww, out hh);

                var xw0 = xx + ww;
                var yh0 = yy + hh;

                // A region passes the low side if it starts past 0 and ends at or beyond the
                // offset, or starts at or beyond it; with leftOffset 42, x 30 width 20 passes, x
                // 10 width 20 fails, and x 0 always fails.
                var hitXLo = (0 < xx && leftOffset <= xw0) || leftOffset <= xx;
                var hitYLo = (0 < yy && upperOffset <= yh0) || upperOffset <= yy;
                if (hitXLo && xw0 < rghw && hitYLo && yh0 < rghh)
                {
                    // With isFrameInsideOnly, regions fully inside the contour harp are dropped,
                    // and the regions kept get IsFrameTouched set to false.
                    if (isFrameInsideOnly)
                    {
                        // check if completely contained in the framing chord list
                        bool isInside = contourHarpFraming.IsInside(regSrc);

                        // if completely contained reject the region otherweise accept
                        if (isFrameInsideOnly && isInside)
                        {
                            continue;
                        }
                        else
                        {
                            regSrc.IsFrameTouched = isInside;
                        }
                    }
                    else if (isFrameInsideOn)
                    {
                        // check if not inside of inner harp reject region otherwise accept
                        var isInside = harpIn.IsInside(regSrc);
                        if (!isInside)
                        {
                            continue;
                        }

                        if (isFrameTouched)
                        {
                            regSrc.IsFrameTouched = contourHarpFraming.IsInside(regSrc);
                        }
                    }
                    else if (isFrameTouched)
                    {
                        regSrc.IsFrameTouched = contourHarpFraming.IsInside(regSrc);
                    }

                    regsDst.Add(regSrc);
                }
            }
        }
    }
}

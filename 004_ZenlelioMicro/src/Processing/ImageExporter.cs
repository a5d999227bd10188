/*
 * Exports the pixels of an image document through an exchangeable writer. ExportItems turns the
 * document and the options into a sorted, filtered list of items, split by channel, scene and
 * composite, each carrying ROIs from pan and zoom, scene regions, retiling or existing tiles. Do
 * sets up the writer with a shared naming generator and optional metadata writers, then DoCore
 * walks every item and ROI. For each one it renders a raw or display-settings bitmap, optionally
 * with burned-in graphics, and hands it to the writer either whole or through a tile callback.
 * Progress, cancellation, overwrite retries and stream time run through ProgressState, ExportState
 * and the events sink. Doc and Options must be set before Prepare, and ImageWriter as well before
 * Do, which rebuilds the items itself and always finishes and disposes the writer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CyriTix;
using CyriTix.View;
using Zenlelio.Micro.Graphics;
using System.Collections;


namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Export images represented by an <see cref="ImageDocument"/> to some writer
    /// </summary>
    internal class ImageExporter
    {
        /// <summary>
        /// Receives progress reports and can stop the export by returning false from Progress;
        /// while it is null, ProgressReport always answers continue.
        /// </summary>
        private IImageExportEvents exportEvents;
        /// <summary>
        /// Created by InitProgressState inside Do, so ProgressReport and everything that calls it
        /// may only run after that point.
        /// </summary>
        private ProgressState progressState;
        /// <summary>
        /// Cached single-pixel gray bitmap used for ROIs without pixel data; it is rebuilt only
        /// when a different gray value is requested.
        /// </summary>
        private BitmapSource bitmapSourceNoPixelData1x1;
        /// <summary>
        /// Gray value the cached bitmap was built with; compared on every request to decide whether
        /// the cache can be reused.
        /// </summary>
        private int bitmapSourceNoPixelDataValue;
        /// <summary>
        /// Fine-grained progress callback that is fed only from extended writers, and only when the
        /// export has exactly one distinct image.
        /// </summary>
        public Action<double, double, string> SetProgress;
        /// <summary>
        /// Rebuilt from scratch by every Prepare and every Do, so counts always reflect the current
        /// Doc and Options.
        /// </summary>
        private ExportItems exportItems = new ExportItems();
        /// <summary>
        /// Lives for the whole export: once Overwrite turns true it stays true for all later
        /// images, and StreamTime only grows.
        /// </summary>
        private ExportState exportState = new ExportState();

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageExporter"/> class.
        /// </summary>
        public ImageExporter()
            {
            }

        /// <summary>
        /// Gets or sets the document <see cref="Document"/>
        /// </summary>
        public ImageDocument Doc { get; set; }

        /// <summary>
        /// Must be non-null before Prepare or Do; most steps read it without further checks.
        /// </summary>
        internal ImageExporterOptions Options { get; set; }
        /// <summary>
        /// Must be non-null before Do; Do disposes it at the end, so a new writer has to be
        /// assigned before Do runs again.
        /// </summary>
        internal IExportImageWriter ImageWriter { get; set; }
        /// <summary>
        /// Write-only; it is stored in exportEvents, which ProgressReport reads.
        /// </summary>
        internal IImageExportEvents ExportEvents { set { exportEvents = value; } }

        /// <summary>
        /// Prepares this instance.
        /// Must be called before Do()
        /// </summary>
        public void Prepare()
            {
            // Throws InvalidOperationException when Doc or Options is missing; no writer is needed
            // yet, so image counts can be queried before one exists.
            CheckStatePrepare();
            
            // Fills exportItems so that TryGetNumberOfImages and TryGetTotalDurationOfMovie have
            // data to count.
            SetupExportItems();
        }

        /// <summary>
        /// Needs Prepare or Do to have built the item list first. The result sums the ROI counts of
        /// distinct-channel items and of composite items and always returns true.
        /// </summary>
        public bool TryGetNumberOfImages(ref long totalnumberOfImages)
            {
            // Example: three channel items with four tiles each plus one composite item with four
            // tiles gives 12 + 4 = 16.
            totalnumberOfImages = exportItems.TotalNumberOfDistinctImages + exportItems.TotalNumberOfMultichannelComposites;
            return true;
            }

        /// <summary>
        /// Computes the movie length in milliseconds from the image count and the frame duration.
        /// It returns false when the video settings are missing or invalid, or when the duration
        /// cannot be known in advance.
        /// </summary>
        public bool TryGetTotalDurationOfMovie(ref long duration)
            {
            if (this.Options == null)
                return false;

            // Both the flag on the options and the validity of the settings object must hold
            // before any duration is derived.
            if (!this.Options.VideoExportSettingsValid || !this.Options.VideoExportSettings.Valid)
                return false;

            // The image count is the same total that TryGetNumberOfImages reports, so Prepare must
            // have run.
            long nNumberOfImages = 0;
            if (!TryGetNumberOfImages(ref nNumberOfImages))
                return false;

            if (this.Options.VideoExportSettings.FrameRateMatchingMode == VideoExportSettings.FramerateMatchingMode.FixedFrameDuration)
                {
                // The fixed duration goes through the same conversion as the 90 kHz value in the
                // one-to-one branch: divide by 90000 for seconds, multiply by 1000 for
                // milliseconds. For example, 3600 gives 40 ms.
                var framedurationMs = this.Options.VideoExportSettings.SourceFrameDurationFixed / 90000.0 * 1000.0;

                // Adding 0.5 before truncation rounds to the nearest millisecond; 40 ms times 25
                // images gives 1000.
                duration = (long)(framedurationMs * nNumberOfImages + 0.5);
                return true;
                }

            if (this.Options.VideoExportSettings.FrameRateMatchingMode == VideoExportSettings.FramerateMatchingMode.OneToOne)
                {
                // Only writer options of type ExportImageWriterMovieOptions2 carry a frame
                // duration; any other writer options fall through to the final false.
                if ((this.Options.ImgWriterOptions != null) && (this.Options.ImgWriterOptions is ExportImageWriterMovieOptions2))
                    {
                    // Example: a frame duration of 3000 ticks at 90 kHz is 33.33 ms, so 30 images
                    // give a duration of 1000 ms after rounding.
                    var frameDurationIn90kHzUnits = ((ExportImageWriterMovieOptions2)this.Options.ImgWriterOptions).FrameDuration90kHz;
                    var frameDurationInMs = frameDurationIn90kHzUnits / 90000.0 * 1000.0;
                    duration = (long)(frameDurationInMs * nNumberOfImages + 0.5);
                    return true;
                    }
                }

            // Frame times taken from acquisition time are not known before export, so no duration
            // is reported.
            if (this.Options.VideoExportSettings.FrameRateMatchingMode == VideoExportSettings.FramerateMatchingMode.AcquisitionTime)
                {
                return false;
                }

                return false;
            }

        /// <summary>
        /// Does this instance.
        /// </summary>
        public ExecState Do()
            {
            // The try/finally makes sure the writer is finished and disposed on every path,
            // including a fatal return from setup and an exception from the state check.
            try
                {
                CheckStateDo();
                // The items are rebuilt here even if Prepare already ran, so changes made to
                // Options between Prepare and Do take effect.
                SetupExportItems();

                // The writer is initialized before progress tracking exists; a fatal setup error
                // returns before any image is processed.
                ExecState execState = SetupImageWriter();

                if (execState.Status == ExecStatus.FatalError)
                    {
                    return execState;
                    }

                // This must come after SetupExportItems, because the expected total is derived
                // from the freshly built item counts.
                InitProgressState();

                execState = DoCore();

                return execState;
                }
            finally
                {
                if (ImageWriter != null)
                    {
                    ImageWriter.Finish();
                    ImageWriter.Dispose();
                    }
                }
            }
                     
        /// <summary>
        /// CreateFromDocument clears all earlier state itself, so calling this repeatedly is
        /// allowed.
        /// </summary>
        private void SetupExportItems()
            {
            exportItems.CreateFromDocument(Doc, Options);
            }

        private ExecState SetupImageWriter()
            {
            ExportWriterInitOptions writerInitOpts;

            // The OME-TIFF writer needs extra init data: the document, the subset string and a
            // pixel format per channel.
            if(ImageWriter is OMETIFFImgWriter)
                {
                OMEExportWriterInitOptions omeWriterOpts = new OMEExportWriterInitOptions();
                omeWriterOpts.ImgDocument = Doc;
                if (Options.ImageRangeSelectionMode == ImageExporterOptions.RangeSelectionMode.SubsetInfoString)
                    omeWriterOpts.SubSetDefinitionString = Options.SubsetInfoString;

                // These formats describe what each channel will be written as, mirroring the raw
                // or display-settings choice made later per image.
                omeWriterOpts.OMEChannelInfos = GetOMEChannelInfos();

                writerInitOpts = omeWriterOpts;
                }
            else
                {
                writerInitOpts = new ExportWriterInitOptions();
                }
            
            // Writer-specific settings are passed through unchanged from the exporter options.
            writerInitOpts.Options = this.Options.ImgWriterOptions;

            // One naming generator is shared by the image writer, the file-specific metadata
            // writer and the XML metadata writer, so all of them derive the same file names.
            ExportNamingGenerator namingGenerator = new ExportNamingGenerator();


            ExportNamingGeneratorInitOptions namingOpts = new ExportNamingGeneratorInitOptions();
            namingOpts.DestPath = this.Options.DestFolder;
            namingOpts.NamingOptions = this.Options.NamingOptions;

            namingGenerator.Init(namingOpts);


            writerInitOpts.PicNaming = namingGenerator;


            // When per-file metadata is off, MDWriter stays null on the init options.
            if (this.Options.WriteFileSpecificMetaData == true)
                {
                FileSpecificMDWriter fmdWriter = new FileSpecificMDWriter();

                FileSpecificMDWriter.InitOptions fmdOpts = new FileSpecificMDWriter.InitOptions();
                fmdOpts.NamingGenerator = namingGenerator;
                fmdOpts.Doc = Doc;

                fmdWriter.Init(fmdOpts);

                writerInitOpts.MDWriter = fmdWriter;
                }
            

            // The XML metadata is written before the writer is initialized; if it fails, the
            // export stops before any image file is created.
            if (Options.WriteMetaDataXML == true)
                {
                ExecState execState = WriteMetaData(namingGenerator);

                if (execState.Status != ExecStatus.OK)
                    {
                    return execState;
                    }
                }

            // Flags travel to the writer as string keys; a key is added only when its option is
            // true, so a missing key means off.
            System.Collections.Generic.IDictionary<string, object> options = null;

            options = new System.Collections.Generic.Dictionary<string, object>();

            if(Options.CreateZIPArchive == true)
                {
                options.Add("CreateZIPArchive", true);
                }

            if ( Options.TryToOverwrite == true)
                options.Add("TryToOverwrite", true);
            // Any exception from Initialize is turned into a FatalError state instead of
            // propagating; Do's finally block still calls Finish and Dispose.
            try
                {
                ImageWriter.Initialize(writerInitOpts, options);
                }
            catch(Exception e)
                {
                return new ExecState(ExecStatus.FatalError, e);
                }

            return new ExecState(ExecStatus.OK);
            }

        /// <summary>
        /// Wraps the static metadata writer so that any exception becomes a FatalError state that
        /// SetupImageWriter can return.
        /// </summary>
        private ExecState WriteMetaData(ExportNamingGenerator namingGenerator)
            {
            try
                {
                MetaDataWriter.WriteMetaData(Doc, namingGenerator);
                }
            catch(Exception e)
                {
                return new ExecState(ExecStatus.FatalError, e);
                }
            return new ExecState(ExecStatus.OK);
            }

        /// <summary>
        /// Builds one pixel-format entry per document channel, indexed by position 0 to SizeC-1,
        /// which GetOMEChannelInfo later looks up by channel number.
        /// </summary>
        private List<OMEChannelInfo> GetOMEChannelInfos()
            {
            SubsetBounds docBounds = Doc.Bounds;
            int channelCount = docBounds.SizeC;
            List<OMEChannelInfo> channelInfos = new List<OMEChannelInfo>(channelCount);
            // Cloned so that narrowing the channel range below does not change the document's own
            // bounds.
            SubsetBounds channelBounds = docBounds.Clone();

            for (int channelNo = 0; channelNo < channelCount; channelNo++)
                {
                OMEChannelInfo channelInfo = new OMEChannelInfo();
                channelBounds.SizeC = 1;
                channelBounds.StartC = channelNo;
                // An accessor limited to one channel is created only to read that channel's pixel
                // type.
                ImageAccessor accessor = Doc.CreateAccessor(channelBounds);

                // Images rendered with display settings are always RGB, whatever the source pixel
                // type.
                if ((Options.ProcessingMode & ProcessingModeFlags.WithDisplaySettings) == ProcessingModeFlags.WithDisplaySettings)
                    {
                    channelInfo.PixelFormat = PixelFormats.Bgr24;
                    }
                else
                    {
                    // Raw channels keep their depth where a matching WPF format exists: Bgr48
                    // becomes Rgb48, Gray16 and Gray8 stay, and every other type falls back to
                    // Bgr24.
                    switch (accessor.PixelType)
                        {
                        case PixelType.Bgr48:
                            channelInfo.PixelFormat = PixelFormats.Rgb48;
                            break;
                        case PixelType.Gray16:
                            channelInfo.PixelFormat = PixelFormats.Gray16;
                            break;
                        case PixelType.Gray8:
                            channelInfo.PixelFormat = PixelFormats.Gray8;
                            break;
                        default:
                            channelInfo.PixelFormat = PixelFormats.Bgr24;
                            break;
                        }
                    }

                channelInfos.Add(channelInfo);
                }

            return channelInfos;
            }

        /// <summary>
        /// Guards Prepare; unlike CheckStateDo it does not require a writer.
        /// </summary>
        private void CheckStatePrepare()
            {
            if (Doc == null || this.Options == null)
                {
                throw new InvalidOperationException("class not ready for Prepare-operation");
                }
            }

        private void CheckStateDo()
            {
            if (Doc == null || this.Options == null || ImageWriter == null)
                {
                throw new InvalidOperationException("class not ready for Do-operation");
                }
            }

        /// <summary>
        /// Plain carrier for the writer options, the naming generator and the optional metadata
        /// writer that Initialize receives.
        /// </summary>
        private class ExportWriterInitOptions : IExportWriterInitOptions
            {
            #region IExportWriterInitOptions Members

            private ExportImageWriterOptions options;
            public ExportImageWriterOptions Options { get { return options; } set { options = value; } }

            private IExportNamingGenerator picNaming;
            public IExportNamingGenerator PicNaming { get { return picNaming; } set { picNaming = value; } }

            private IExportFileSpecificMDWriter metadataWriter;
            public IExportFileSpecificMDWriter MDWriter { get { return metadataWriter; } set { metadataWriter = value; } }
            #endregion
            }

        /// <summary>
        /// Adds the document, subset and channel formats that the OME writer reads through
        /// IExportWriterOMEInitInfo.
        /// </summary>
        private sealed class OMEExportWriterInitOptions : ExportWriterInitOptions, IExportWriterOMEInitInfo
            {
            #region IExportWriterOMEInitInfo Members

            private ImageDocument imgDoc;
            public ImageDocument ImgDocument { get { return imgDoc; } set { imgDoc = value; } }

            private string subsetDefinition;
            /// <summary>
            /// Setting a new string drops the cached parsed subset, so SubSetInfo parses the new
            /// value on its next read.
            /// </summary>
            public string SubSetDefinitionString { get { return subsetDefinition; } set { subsetDefinition = value; this.subSetInfo = null; } }

            private SubsetInfo subSetInfo;
            public SubsetInfo SubSetInfo
                {
                get
                    {
                    // Parsed lazily on first access with one-based document coordinates; a null
                    // string keeps the result null.
                    if (subSetInfo == null && SubSetDefinitionString != null)
                        {
                        subSetInfo = new SubsetInfo(SubSetDefinitionString, IndexingMode.OneBasedInDocCoordinates);
                        }

                    return subSetInfo;
                    }
                }

            private IList<OMEChannelInfo> omeChannelInfos;
            public IList<OMEChannelInfo> OMEChannelInfos { get { return omeChannelInfos; } set { omeChannelInfos = value; } }
            /// <summary>
            /// Returns false for a channel number outside the list and leaves info unchanged in
            /// that case.
            /// </summary>
            public bool GetOMEChannelInfo(int channelNo, ref OMEChannelInfo info)
                {
                if (channelNo < 0 || channelNo >= OMEChannelInfos.Count)
                    {
                    return false;
                    }
                info = OMEChannelInfos[channelNo];
                return true;
                }

            #endregion
            }
        #region @"private progress methods"
        /// <summary>
        /// Holds the expected total of images, fixed when it is created, and a running count of
        /// frames processed.
        /// </summary>
        protected class ProgressState
            {
            public ProgressState(int totalNumber)
                {
                this.totalNumberOfImageAccessors = totalNumber;
                }

            private int totalNumberOfImageAccessors;
            public int TotalNumberOfImageAccessors { get { return totalNumberOfImageAccessors; } }

            private int framesProcessed;
            public int FramesProcessed { get { return framesProcessed; } }

            public void IncFramesProcessed()
                {
                framesProcessed++;
                }

            public void AddFramesProcessed(int addend)
                {
                framesProcessed += addend;
                }
            }
        
        /// <summary>
        /// Builds the report from the counts as they stand before the addend is applied. A call
        /// with 0 just polls for cancellation. With a total of 4 and two images done, a call with 1
        /// reports 2 of 4 (PercentDone 0.5, a fraction, not a percentage) and then raises the count
        /// to 3. A total of zero makes the double division yield NaN.
        /// </summary>
        private bool ProgressReport(int framesProcessed)
            {
            ExportProgressInfo info = new ExportProgressInfo();

            info.FramesProcessed = progressState.FramesProcessed;
            info.TotalFrames = progressState.TotalNumberOfImageAccessors;
            info.PercentDone = (double)info.FramesProcessed / (double)info.TotalFrames;

            progressState.AddFramesProcessed(framesProcessed);
            bool bContinue = true;
            // Without an events sink the export always continues.
            if (exportEvents != null)
                bContinue = exportEvents.Progress(info);

            return bContinue;
            }


        #endregion

        /// <summary>
        /// Decides whether a failed AddImage may be retried. Only a continuable FormalFileExists
        /// error qualifies, and only when TryToOverwrite is set. The first such error switches the
        /// shared overwrite flag on and asks for a retry. Once the flag is on, any further such
        /// error is final, so each image gets at most one retry.
        /// </summary>
        private bool HandleExportError(Exception excp)
            {
            if(excp is ExportImageWriterException)
                {
                ExportImageWriterException expWriteExp = excp as ExportImageWriterException;
                if( expWriteExp.CanContinue && expWriteExp.ErrorCategory == ExportImageWriterException.Category.FormalFileExists  )
                    {
                    // Once overwrite has been tried, a repeated file-exists error means
                    // overwriting did not help, so the error is reported as fatal.
                    if (exportState.Overwrite == true) // only one try
                        return false;
                    if( Options.TryToOverwrite == true)
                        {
                        // The flag stays set for the rest of the export, so later images are
                        // written with overwrite from the start.
                        exportState.Overwrite = true;
                        return true;
                        }
                    }
                }
            return false;
            }

        /// <summary>
        /// Estimates how many images the export writes from the processing mode and the
        /// multichannel mode; ProgressReport uses this as its total. Example: Raw plus
        /// WithDisplaySettings on a multichannel document in DistinctChannelsAndComposite mode,
        /// with 6 distinct and 2 composite ROIs, gives 6 + 6 + 2 = 14.
        /// </summary>
        private void InitProgressState()
            {

            int numAccessors = 0;
            int totalNumberOfDistinctImages= exportItems.TotalNumberOfDistinctImages;
            int totalNumberOfMultiChCompos = exportItems.TotalNumberOfMultichannelComposites;
            // Raw export adds one image per distinct ROI.
            if ((Options.ProcessingMode & ProcessingModeFlags.Raw) == ProcessingModeFlags.Raw)
                {
                numAccessors += totalNumberOfDistinctImages;
                }

            if ((Options.ProcessingMode & ProcessingModeFlags.WithDisplaySettings) == ProcessingModeFlags.WithDisplaySettings)
                {
                // check for existence of channels
                if(Doc.Bounds.IsMultiChannel == false)
                    {
                    // Without several channels there are no composites, so only the distinct ROIs
                    // count.
                    numAccessors += totalNumberOfDistinctImages;
                    }
                else
                    {
                    switch (this.Options.MCMode)
                        {
                        case MultichannelMode.DistinctChannelsAndComposite:
                                {
                                numAccessors += totalNumberOfDistinctImages;
                                numAccessors += totalNumberOfMultiChCompos;
                                break;
                                }
                        case MultichannelMode.ChannelComposite:
                                {
                                numAccessors += totalNumberOfMultiChCompos;
                                break;
                                }

                        case MultichannelMode.DistinctChannels:
                                {
                                numAccessors += totalNumberOfDistinctImages;
                                break;
                                }
                        }
                    }
                }

            this.progressState = new ProgressState(numAccessors);
            }

        /// <summary>
        /// Returns the indices of the selected channels in order; the list is empty, never null,
        /// when none is selected.
        /// </summary>
        private static List<int> CreateChannelsEnabledList(DisplaySetting displaySetting)
            {
            List<int> result = new List<int>();
            for (int i = 0; i < displaySetting.Channels.Count; i++)
                {
                if (displaySetting.Channels[i].IsSelected)
                    {
                    result.Add(i);
                    }
                }

            return result;
            }


        /// <summary>
        /// Prepares a raw export of one ROI. For a single enabled channel it also tries to find a
        /// stored sub-block that matches the ROI exactly, so the raw bitmap can be built straight
        /// from that block.
        /// </summary>
        private static ProcessSingleImgInfo CreateProcessSingleImgInfoRAW(ExportItemInfo expInfo, int index)
            {

            ProcessSingleImgInfo processSingleImgInfo = new ProcessSingleImgInfo();
            processSingleImgInfo.Processing = ProcessSingleImgInfo.ProcessingMode.RawExport;
            Int32Rect rect = expInfo.ROIList[index].ROI;
            // Sub-block lookup only happens for single-channel items; multichannel items keep
            // ImgSubBlock null and are rendered through the accessor.
            if (!expInfo.ChannelsEnabledInfo.IsMultiChannel())
            {
                // Pixel data is only taken from the first enabled channel.
                SubsetBounds bounds = expInfo.ImageAccessor.Bounds.Clone();
                bounds.StartC = expInfo.ChannelsEnabledInfo.GetFirstEnabledChannelNo();
                bounds.SizeC = 1;
                bounds.StartX = rect.X;
                bounds.StartY = rect.Y;
                bounds.SizeX = rect.Width;
                bounds.SizeY = rect.Height;
                ImageSubBlockCollection imgSubBlocks = expInfo.ImageAccessor.GetSubBlocksCoveringBounds(bounds, 1, null);

                if (imgSubBlocks != null)
                    {
                    // Only a block with the same start and size as the ROI is taken; if none
                    // matches, ImgSubBlock stays null and CreateRawBitmapSource reads from the
                    // accessor instead.
                    processSingleImgInfo.ImgSubBlock = imgSubBlocks.FirstOrDefault(sb => sb.Bounds.StartX == rect.X && sb.Bounds.StartY == rect.Y && sb.Bounds.SizeX == rect.Width && sb.Bounds.SizeY == rect.Height);
                    }
            }

            // The new accessor restricts only X and Y to the ROI; the other dimensions come from
            // the item's accessor.
            processSingleImgInfo.ImageAccessor = expInfo.ImageAccessor.CreateAccessor(new SubsetBounds(rect.X, rect.Y, rect.Width, rect.Height));
            processSingleImgInfo.MIndex = expInfo.ROIList[index].MIndex;
            processSingleImgInfo.DisplaySettings = expInfo.DisplaySettings;

            // Decides both the default transparency in raw rendering and the fill value for ROIs
            // without pixel data.
            processSingleImgInfo.IsBrightFiled = CalcBrightFiled(processSingleImgInfo.ImageAccessor);

            return processSingleImgInfo;
            }

        /// <summary>
        /// Returns true when the image metadata marks the relevant channels with the contrast
        /// method "Brightfield". With no bounds on the accessor every listed channel must match, so
        /// an empty channel list also yields true. With bounds, only the channel at StartC is
        /// checked. Missing metadata sections give false.
        /// </summary>
        static private bool CalcBrightFiled(ImageAccessor accessor)
            {
            
            bool bIsBrightFiled = false;
            var imageMetaData = accessor.GetMetadata();
            if (imageMetaData.HasInformation && 
                imageMetaData.Information.HasImage &&
                imageMetaData.Information.Image.HasDimensions &&
                imageMetaData.Information.Image.Dimensions.HasChannels
                )
                {
                var channels = imageMetaData.Information.Image.Dimensions.Channels;
                if (accessor.Bounds == null)
                    {
                    bIsBrightFiled = true;
                    foreach(var channel in channels)
                        {
                        if( channel.ContrastMethod != "Brightfield")
                            {
                            bIsBrightFiled = false;
                            break;
                            }                        
                        }
                    }
                else
                    {
                    // The metadata channel list is indexed directly by the accessor's StartC.
                    bIsBrightFiled = channels[accessor.Bounds.StartC].ContrastMethod == "Brightfield";
                    }
                
                }

            return bIsBrightFiled;
            }


        /// <summary>
        /// Prepares one ROI for rendering through display settings, carrying the item's graphics
        /// layers when burn-in is on.
        /// </summary>
        private static  ProcessSingleImgInfo CreateProcessSingleImgInfoWithDisplaySettings(ExportItemInfo expInfo, int index, GraphicLayerCollection glc)
            {
            ProcessSingleImgInfo processSingleImgInfo = new ProcessSingleImgInfo();
            processSingleImgInfo.Processing = ProcessSingleImgInfo.ProcessingMode.WithDisplaySettings;

            SubsetBounds subsetBounds;

            ROIInfo roiinfo = expInfo.ROIList[index];

            // The M index is applied to the bounds only when it came from an existing tile.
            // Retiling ROIs also carry an M index, but there it only numbers the tiles for naming
            // and matches no M coordinate in the data.
            subsetBounds = new SubsetBounds(roiinfo.ROI);
            var ri = expInfo.ROIList[index];
            if (ri.MIndex != null)
                {
                var r2 = expInfo.ROIList[index];
                if (r2.MIndexOriginatesFromTilePosition == true)
                    {
                    subsetBounds.StartM = expInfo.ROIList[index].MIndex.Value;
                    }
                }

            // The accessor is narrowed to the ROI, plus the tile's M coordinate where one applies.
            processSingleImgInfo.ImageAccessor = expInfo.ImageAccessor.CreateAccessor(subsetBounds);
            // This is null when burn-in is off, which makes CreateWithDisplaySettingsBitmapSource
            // return the plain rendering.
            processSingleImgInfo.GraphicLayer = glc;

            processSingleImgInfo.MIndex = expInfo.ROIList[index].MIndex;
            processSingleImgInfo.DisplaySettings = expInfo.DisplaySettings;

            processSingleImgInfo.IsBrightFiled = CalcBrightFiled(processSingleImgInfo.ImageAccessor);
               
            return processSingleImgInfo;
            }
        /// <summary>
        /// Returns a 1x1 Bgr24 bitmap filled with the given gray value, reusing the cached instance
        /// while the value is unchanged.
        /// </summary>
        private BitmapSource Get1x1BitmapSourceForNoPixelData(int value)
            {
            if (bitmapSourceNoPixelData1x1 == null || bitmapSourceNoPixelDataValue != value)
                {
                byte[] pixels = new byte[3];
                pixels[0] = (byte)value;
                pixels[1] = (byte)value;
                pixels[2] = (byte)value;
                // One pixel at 96 dpi with a stride of 3 bytes; the same value goes into the blue,
                // green and red bytes.
                bitmapSourceNoPixelData1x1 = BitmapSource.Create(1, 1, 96, 96, PixelFormats.Bgr24, null, pixels, 3);
                bitmapSourceNoPixelDataValue = value;
                }
            return bitmapSourceNoPixelData1x1;
            }

        /// <summary>
        /// Walks every item yielded by the enumerator and every ROI of it, building a
        /// ProcessSingleImgInfo of the matching type and passing it on. The first non-OK state
        /// (cancel or fatal) stops the whole export and is returned as it is.
        /// </summary>
        private ExecState DoCore()
            {
            foreach (ExportItemInfo expInfo in exportItems.ExportItemsEnumerator)
                {
                // The display setting is computed once per item and shared by all of its ROIs; the
                // enumerator creates a fresh ExportItemInfo each time, so nothing carries over
                // between items.
                expInfo.DisplaySettings = GetDisplaySetting(expInfo);
                // Graphics layers are prepared once for the item's whole accessor and reused for
                // each ROI.
                GraphicLayerCollection glc = Options.BurnInGraphicsLayer ? GetAndPrepareGraphicsLayersCollection(expInfo.ImageAccessor) : null;

                for (int index = 0; index < expInfo.ROIList.Count; index++)
                    {
                    ProcessSingleImgInfo info;
                    if (expInfo.Type == ExportItemInfo.ExportTypes.RawExport)
                        {
                        info = CreateProcessSingleImgInfoRAW(expInfo, index);
                        }
                    else if (expInfo.Type == ExportItemInfo.ExportTypes.WithDisplaySettings)
                        {
                        info = CreateProcessSingleImgInfoWithDisplaySettings(expInfo, index, glc);
                        }
                    else
                        {
                        // Types other than raw or display settings produce no image.
                        continue;
                        }

                    ExecState execState = ProcessSingleImage(info);
                    if (execState.Status != ExecStatus.OK)
                        {
                        return execState;
                        }
                    }
                }

            return new ExecState(ExecStatus.OK);
            }

        /// <summary>
        /// Clones the document's display setting so the export never changes it, hides the range
        /// indicator, and merges channels only when more than one is enabled. The channel selection
        /// is copied from the item's enabled bits. Example: bits {0, 2} of 3 select channels 0 and
        /// 2 and turn merging on.
        /// </summary>
        private DisplaySetting GetDisplaySetting(ExportItemInfo expInfo)
            {
            DisplaySetting displaySetting = Doc.Metadata.DisplaySetting.Clone();
            displaySetting.ShowRangeIndicator = false;
            displaySetting.MergeChannels = expInfo.ChannelsEnabledInfo.IsMultiChannel();

            for (int i = 0; i < expInfo.ChannelsEnabledInfo.ChannelCount; i++)
                {
                displaySetting.Channels[i].IsSelected = expInfo.ChannelsEnabledInfo.IsChannelEnabled(i);
                }

            return displaySetting;
            }

        /// <summary>
        /// The layers are fetched and measured for the given sub-image through RenderUtils.
        /// </summary>
        private GraphicLayerCollection GetAndPrepareGraphicsLayersCollection(ImageAccessor subImg)
            {
            return RenderUtils.GetLayersForSubsetBoundsAndMeasure(Doc, subImg);
            }

        /// <summary>
        /// Fills naming and per-file metadata for one image, then hands it to the writer. Plain
        /// writers get a finished bitmap. Writers implementing IExportImageWriterEx get the output
        /// size and a callback that renders tiles on demand.
        /// </summary>
        private ExecState ProcessSingleImage(ProcessSingleImgInfo info)
            {
            // The output format is fixed up front so the eager bitmap, the tile callback and
            // TargetPixelType all agree.
            PixelFormat destPixelFmt = DetermineDestBitmapSourceFormat(info);

            ExportWriterAddImageInfoBase addImageInfo;
            if (!(ImageWriter is IExportImageWriterEx))
                {
                addImageInfo = new ExportWriterAddImageInfo();
                }
            else
                {
                // Extended writers are told the target pixel type derived from the same
                // destination format.
                addImageInfo = new ExportWriterAddImageInfoEx { TargetPixelType = PixelHelper.GetPixelTypeFromPixelFormat(destPixelFmt) };
                }

            SubsetBounds bounds = info.ImageAccessor.Bounds;
            // File naming sees the accessor bounds extended by the M index when one exists.
            addImageInfo.NamingInfo.Bounds = ExportUtilities.AddMIndexIfPresent(bounds, info.MIndex);
            addImageInfo.NamingInfo.DispSetting = info.DisplaySettings;
            addImageInfo.NamingInfo.NamingDimensionInfo = exportItems.NamingDimensionInfo;
            addImageInfo.NamingInfo.UseXYForNaming = exportItems.UseXYInNaming;
            addImageInfo.NamingInfo.UseChannelNames = Options.UseChannelNames;

            FileSpecificMetadataInfo metadataInfo = new FileSpecificMetadataInfo();
            metadataInfo.Bounds = ExportUtilities.AddMIndexIfPresent(info.ImageAccessor.Bounds, info.MIndex);
            // The enabled-channel list is taken from the display setting, which GetDisplaySetting
            // has already aligned with the item's enabled bits.
            metadataInfo.EnabledChannelsList = CreateChannelsEnabledList(info.DisplaySettings);

            switch (info.Processing)
                {
                case ProcessSingleImgInfo.ProcessingMode.RawExport:
                    metadataInfo.ProcessingMode = ExportProcessingMode.Raw;
                    addImageInfo.NamingInfo.ImgProcessingInfo.ExportMode = ImageProcessingInfo.Mode.ExportRaw;
                    break;
                default:
                    metadataInfo.ProcessingMode = ExportProcessingMode.DisplaySettings;
                    addImageInfo.NamingInfo.ImgProcessingInfo.ExportMode = ImageProcessingInfo.Mode.ExportWithDisplaySettings;
                    break;
                }

            metadataInfo.Document = Doc;
            addImageInfo.MetaData = new FileSpecificMetadata(metadataInfo);
            // The zoom is derived from the accessor's rectangle and the options; the tile callback
            // and the size calculation use the same formula.
            addImageInfo.Zoom = ExportUtilities.CalcZoom(ExportUtilities.GetInt32RectFromImageAccessor(info.ImageAccessor), Options);

            if (!(ImageWriter is IExportImageWriterEx))
                {
                // Safe cast: addImageInfo was created as ExportWriterAddImageInfo on exactly this
                // branch.
                ExportWriterAddImageInfo writerAddImageInfo = (ExportWriterAddImageInfo)addImageInfo;
                try
                    {
                    if (info.Processing == ProcessSingleImgInfo.ProcessingMode.RawExport)
                        {
                        // Rendering errors on this path become FatalError; the writer is never
                        // called for this image.
                        writerAddImageInfo.Bitmap = CreateRawBitmapSource(info, destPixelFmt);
                        }
                    else if (info.Processing == ProcessSingleImgInfo.ProcessingMode.WithDisplaySettings)
                        {
                        writerAddImageInfo.Bitmap = CreateWithDisplaySettingsBitmapSource(info, destPixelFmt);
                        }
                    }
                catch (Exception e)
                    {
                    return new ExecState(ExecStatus.FatalError, e);
                    }

                // The output size comes from the rendered bitmap itself.
                addImageInfo.WidthBitmap = writerAddImageInfo.Bitmap.PixelWidth;
                addImageInfo.HeightBitmap = writerAddImageInfo.Bitmap.PixelHeight;
                return AddImageToImageWriter(writerAddImageInfo);
                }

            // Extended writers never get a full bitmap; the size is computed from bounds and zoom,
            // and pixels are produced per requested tile.
            ExportWriterAddImageInfoEx addImageInfoEx = (ExportWriterAddImageInfoEx)addImageInfo;
            int width, height;
            CalculateBitmapWidthHeight(info, out width, out height);
            addImageInfo.WidthBitmap = width;
            addImageInfo.HeightBitmap = height;

            double zoom = addImageInfo.Zoom;
            // The writer passes tile rectangles in output pixels; dividing by the zoom maps them
            // back to source pixels, offset by the accessor start and rounded to the nearest
            // pixel. Example: zoom 0.5, accessor StartX 1000, tile X 100, width 256 gives a source
            // start of 1200 and a width of 512.
            addImageInfoEx.GetTileFunc = (Int32Rect roi) =>
                {
                BitmapSource tile = null;
                // Works on a copy so that replacing the accessor and sub-block here leaves the
                // shared info untouched for other tiles.
                ProcessSingleImgInfo tileInfo = new ProcessSingleImgInfo(info);
                int startX = tileInfo.ImageAccessor.Bounds.StartX + (int)(roi.X / zoom + 0.5);
                int startY = tileInfo.ImageAccessor.Bounds.StartY + (int)(roi.Y / zoom + 0.5);
                int sizeX = (int)(roi.Width / zoom + 0.5);
                int sizeY = (int)(roi.Height / zoom + 0.5);
                SubsetBounds tileBounds = new SubsetBounds(new Int32Rect(startX, startY, sizeX, sizeY));
                tileInfo.ImageAccessor = tileInfo.ImageAccessor.CreateAccessor(tileBounds);
                // Clearing the sub-block forces raw rendering to read from the tile's accessor and
                // not from a block that covers the whole ROI.
                tileInfo.ImgSubBlock = null;

                if (info.Processing == ProcessSingleImgInfo.ProcessingMode.RawExport)
                    {
                    tile = CreateRawBitmapSource(tileInfo, destPixelFmt);
                    }
                else if (info.Processing == ProcessSingleImgInfo.ProcessingMode.WithDisplaySettings)
                    {
                    tile = CreateWithDisplaySettingsBitmapSource(tileInfo, destPixelFmt);
                    }

                return tile;
                };

            // Fine progress from the writer is forwarded only when the export has a single
            // distinct image, so it cannot clash with the per-image progress.
            addImageInfoEx.SetProgress = (double current, double maximum, string message) =>
                {
                if (exportItems.TotalNumberOfDistinctImages == 1 && SetProgress != null)
                    {
                    SetProgress(current, maximum, message);
                    }
                };

            return AddImageToImageWriterEx(addImageInfoEx);
            }

        /// <summary>
        /// Sends one finished bitmap to the writer. Each attempt first polls for cancellation, then
        /// passes the current overwrite flag, the stream time and a cancel check the writer can
        /// poll. A Cancelled writer error becomes UserAborted. An error that HandleExportError
        /// accepts repeats the loop with overwrite on, and any other error is fatal. After success
        /// the stream time advances and progress counts one image.
        /// </summary>
        private ExecState AddImageToImageWriter(ExportWriterAddImageInfo addImageInfo)
            {
            bool done;
            do
                {
                done = true;
                // Polling with 0 checks for cancel without counting anything.
                if (!ProgressReport(0))
                    {
                    return new ExecState(ExecStatus.UserAborted);
                    }

                try
                    {
                    addImageInfo.Overwrite = exportState.Overwrite;
                    addImageInfo.StreamTime = exportState.StreamTime;
                    // The writer can poll this delegate during long writes; it returns true when
                    // the events sink asks to stop.
                    addImageInfo.CheckForCancel = () => !ProgressReport(0);
                    ImageWriter.AddImage(addImageInfo);
                    }
                catch (Exception e)
                    {
                    ExportImageWriterException writerException = e as ExportImageWriterException;
                    if (writerException != null && writerException.ErrorCategory == ExportImageWriterException.Category.UserAborted)
                        {
                        return new ExecState(ExecStatus.UserAborted);
                        }

                    if (HandleExportError(e))
                        {
                        done = false;
                        }
                    else
                        {
                        return new ExecState(ExecStatus.FatalError, e);
                        }
                    }
                }
            while (!done);

            IncrementStreamTime();
            // The image is counted here; a stop request at this point still returns UserAborted
            // even though the image was written.
            if (!ProgressReport(1))
                {
                return new ExecState(ExecStatus.UserAborted);
                }

            return new ExecState(ExecStatus.OK);
            }

        /// <summary>
        /// Same retry, cancel and progress handling as AddImageToImageWriter, but it calls
        /// AddImageEx on the extended writer with the tile callback.
        /// </summary>
        private ExecState AddImageToImageWriterEx(ExportWriterAddImageInfoEx addImageInfoEx)
            {
            bool done;
            do
                {
                done = true;
                if (!ProgressReport(0))
                    {
                    return new ExecState(ExecStatus.UserAborted);
                    }

                try
                    {
                    addImageInfoEx.Overwrite = exportState.Overwrite;
                    addImageInfoEx.StreamTime = exportState.StreamTime;
                    addImageInfoEx.CheckForCancel = () => !ProgressReport(0);
                    ((IExportImageWriterEx)ImageWriter).AddImageEx(addImageInfoEx);
                    }
                catch (Exception e)
                    {
                    ExportImageWriterException writerException = e as ExportImageWriterException;
                    if (writerException != null && writerException.ErrorCategory == ExportImageWriterException.Category.UserAborted)
                        {
                        return new ExecState(ExecStatus.UserAborted);
                        }

                    if (HandleExportError(e))
                        {
                        done = false;
                        }
                    else
                        {
                        return new ExecState(ExecStatus.FatalError, e);
                        }
                    }
                }
            while (!done);

            IncrementStreamTime();
            if (!ProgressReport(1))
                {
                return new ExecState(ExecStatus.UserAborted);
                }

            return new ExecState(ExecStatus.OK);
            }

        /// <summary>
        /// Output size is the accessor size times the zoom, rounded to the nearest pixel. Example:
        /// 1000 by 600 at zoom 0.25 gives 250 by 150.
        /// </summary>
        private void CalculateBitmapWidthHeight(ProcessSingleImgInfo info, out int width, out int height)
            {
            double zoom = ExportUtilities.CalcZoom(ExportUtilities.GetInt32RectFromImageAccessor(info.ImageAccessor), Options);
            width = (int)(info.ImageAccessor.Bounds.SizeX * zoom + 0.5);
            height = (int)(info.ImageAccessor.Bounds.SizeY * zoom + 0.5);
            }

        /// <summary>
        /// One ROI of an item with an optional M index. The flag says whether that index is a real
        /// M coordinate of a stored tile, or only a running number that is used for naming.
        /// </summary>
        private struct ROIInfo
           {
            public ROIInfo(Int32Rect r)
                {
                roi = r;
                indexM = null;
                mIndexOriginatesFromTilePosition = false;
                }

            public ROIInfo(Int32Rect r, int indexM, bool mIndexOriginatesFromTilePosition)
                {
                roi = r;
                this.indexM = indexM;
                this.mIndexOriginatesFromTilePosition = mIndexOriginatesFromTilePosition;
                }


            private Int32Rect roi;
            public Int32Rect ROI { get { return roi; } }

            private int? indexM;
            public int? MIndex { get { return indexM; } }

            private bool mIndexOriginatesFromTilePosition;
            public bool MIndexOriginatesFromTilePosition 
                { 
                get 
                    { 
                    return mIndexOriginatesFromTilePosition; 
                    } 
                }
            }


        /// <summary>
        /// One bit per channel, indexed by absolute channel number, so the array length is StartC
        /// plus SizeC and lower indices may stay unused.
        /// </summary>
        [System.Diagnostics.DebuggerDisplay("EnabledChannels = {EnabledChannels}")]
        private class ChannelsEnabledInfo
            {
            private readonly BitArray channelsEnabledArray;

            public ChannelsEnabledInfo(int channelCount)
                {
                channelsEnabledArray = new BitArray(channelCount);
                }
            private ChannelsEnabledInfo() { }

            public int ChannelCount { get { return channelsEnabledArray.Count; } }

            /// <summary>
            /// Joins the enabled indices with "+", for example "0+2" for bits 0 and 2; this gives
            /// an empty string when none is enabled.
            /// </summary>
            public string EnabledChannels
                {
                get
                    {
                    System.Text.StringBuilder builder = new System.Text.StringBuilder();

                    var first = true;
                    for (int i = 0; i < channelsEnabledArray.Length; i++)
                        {
                        if (IsChannelEnabled(i))
                            {
                            if(!first)
                                {
                                builder.Append("+");
                                }
                            builder.AppendFormat("{0}", i);
                            first = false;
                            }
                        }

                    return builder.ToString();
                    }
                }

            public void SetChannelEnabled(int channelNo, bool enabled)
                {
                channelsEnabledArray.Set(channelNo, enabled);
                }

            /// <summary>
            /// Enables or disables count consecutive channels starting at the absolute index start.
            /// </summary>
            public void SetChannelsInRange(int start, int count, bool enabled)
                {
                for (int i = 0; i < count; i++)
                    {
                    SetChannelEnabled(i + start, enabled);
                    }
                }
            public void SetAllChannelsEnabled(bool enabled)
                {
                channelsEnabledArray.SetAll(enabled);
                }
            /// <summary>
            /// Returns whether the given channel is enabled.
            /// </summary>
            public bool IsChannelEnabled(int channelNo)
                {
                return channelsEnabledArray.Get(channelNo);
                }

            /// <summary>
            /// Returns the lowest enabled index, or -1 when none is enabled.
            /// </summary>
            public int GetFirstEnabledChannelNo()
                {
                for (int i = 0; i < channelsEnabledArray.Length; i++)
                    {
                    if (IsChannelEnabled(i))
                        {
                        return i;
                        }
                    }
                return -1;
                }

            /// <summary>
            /// Stops scanning as soon as a second enabled channel is found; one or zero enabled
            /// channels gives false.
            /// </summary>
            public bool IsMultiChannel()
                {
                int count = 0;
                for (int i = 0; i < channelsEnabledArray.Length; i++)
                    {
                    if (IsChannelEnabled(i))
                        {
                        count++;
                        if (count > 1)
                            {
                            return true;
                            }
                        }
                    }

                return false;
                }
            }

        /// <summary>
        /// One pass over an item as it is yielded for export: the accessor, ROIs and enabled
        /// channels of the item, plus the export type and the display setting that DoCore fills in.
        /// </summary>
        private sealed class ExportItemInfo
            {
            public ExportItemInfo()
                {
                }

            public List<ROIInfo> ROIList { get; set; }
            public ImageAccessor ImageAccessor { get; set; }
            public DisplaySetting DisplaySettings { get; set; }
            public ChannelsEnabledInfo ChannelsEnabledInfo { get; set; }

            /// <summary>
            /// An <see cref="ExportItemInfo"/> can be defined by one or both flags.
            /// </summary>
            [Flags]
            public enum ExportTypes
                {
                RawExport = 1,
                WithDisplaySettings = 2,
                }

            public ExportTypes Type { get; set; }

            }
        /// <summary>
        /// Builds and holds the list of items to export: it splits the document, assigns ROIs,
        /// filters by subset, sorts, and derives the naming dimensions and M-index range used for
        /// file names.
        /// </summary>
        private sealed class ExportItems
            {
            ImageExporterOptions options;

            List<ExportItem> exportItems;

            ExportNamingDimensionInfo namingDimensionInfo;

            /// <summary>
            /// Set when file names must also carry tile positions, that is for existing tiles or
            /// when new tiles are required.
            /// </summary>
            bool useXYinNamimg = false;
            /// <summary>
            /// Highest M index assigned to any ROI; Clear resets it to int.MinValue, which means no
            /// index has been recorded.
            /// </summary>
            int maxMIndex;

            public ExportItems()
                {
                

                }

            public int MaxMIndex { get { return maxMIndex; } }
            /// <summary>
            /// Sums the ROIs of non-composite items, so each ROI counts as one image.
            /// </summary>
            public int TotalNumberOfDistinctImages { get { return CalculateTotalNumberOfDistinctChannels();} }
            public int TotalNumberOfMultichannelComposites { get { return CalculateTotalNumberOfMCComposites();} }

            public ExportNamingDimensionInfo NamingDimensionInfo { get { return namingDimensionInfo; } }
            public bool UseXYInNaming { get { return useXYinNamimg; } private set { useXYinNamimg = value; } }


            /// <summary>
            /// Order matters: Clear resets all state first, Create fills the list and maxMIndex,
            /// the options are stored, then the naming info is built, because that step reads both
            /// the stored options and maxMIndex.
            /// </summary>
            public void CreateFromDocument(ImageDocument imgDoc, ImageExporterOptions options)
                {
                Clear();

                exportItems = new List<ExportItem>();
                Create(imgDoc.CreateAccessor(), options);
                this.options = options;

                // Position-based naming is needed whenever one item can produce several tiles: new
                // tiles with retiling, or existing tiles.
                if ((options.TileOption == ImageExporterOptions.TileExportOption.ExportNewTilesRelative &&  options.IsRetilingRequired) 
                    || options.TileOption == ImageExporterOptions.TileExportOption.ExportTileAsIs)
                    {
                    UseXYInNaming = true;
                    }

                PrepareNamingDimensionInfo(imgDoc);
                }

            

            /// <summary>
            /// With a channel entry in the subset, only the channels it declares valid are enabled.
            /// A null subset, or one without a channel entry, enables all channels of the bit
            /// array.
            /// </summary>
            private static void SetChannelsEnabledAsInSubset(ChannelsEnabledInfo enabledInfo, SubsetInfo subset)
                {
                SubsetInfo.DimensionIndexSubset cIndex = null;
                if (subset != null)
                    {
                    cIndex = subset.FindIndexInfo(ImageDimension.C);
                    }

                if (cIndex != null)
                    {
                    enabledInfo.SetAllChannelsEnabled(false);
                    for (int i = 0; i < enabledInfo.ChannelCount; i++)
                        {
                        var enable = cIndex.IsValidIndex(i);
                        enabledInfo.SetChannelEnabled(i, enable);
                        }
                    }
                else
                    {
                    enabledInfo.SetAllChannelsEnabled(true);
                    }
                }


            /// <summary>
            /// Replaces a ROI by the stored sub-blocks that cover it. If every block has a valid M
            /// coordinate, each block becomes a ROI tagged with that M. Otherwise the list is
            /// rebuilt with running numbers 0, 1, 2 and so on, marked as not coming from tiles.
            /// </summary>
            private void AddExistingTiles(Int32Rect rectROI, ExportItem expItem)
                {
                SubsetBounds bounds = expItem.ImageAccessorFlat.Bounds.Clone();
                if(!expItem.ChannelsEnabled.IsMultiChannel())
                {
                    // Pixel data is only taken from the first enabled channel.
                    bounds.StartC = expItem.ChannelsEnabled.GetFirstEnabledChannelNo();
                    bounds.SizeC = 1;
                }
                else
                {
                    // Pixel data is taken from channel 0 only. Since composite imaging does not use multiple channels for input.
                    // For composite imaging the checkbox of all input channels is ticked.
                    bounds.StartC = 0;
                    bounds.SizeC = 1;
                }
                bounds.StartX = rectROI.X;
                bounds.StartY = rectROI.Y;
                bounds.SizeX = rectROI.Width;
                bounds.SizeY = rectROI.Height;

                // Get all image sub blocks that intersect with requested subset.
                ImageSubBlockCollection imgSubBlocks = expItem.ImageAccessorFlat.GetSubBlocksCoveringBounds(bounds, 1, null);
                
                // Assume the ROI has a m-index inside.
                bool mIndexIsPresent = true;
                int mIndex = 0;
                // Tracks the largest M seen, so only one update to maxMIndex is needed after the
                // loop.
                int lastMIndex = int.MinValue;
                foreach(ImageSubBlock subBlock in imgSubBlocks)
                    {
                    var subBlockBounds = subBlock.Bounds;

                    if(subBlockBounds.ValidM)
                        {
                        mIndex = subBlockBounds.StartM;
                        }
                    else
                        {
                        // A single block without M invalidates the whole pass; ROIs added so far
                        // are discarded below.
                        mIndexIsPresent = false;
                        break;
                        }

                    expItem.AddROI(new Int32Rect(subBlockBounds.StartX, subBlockBounds.StartY, subBlockBounds.SizeX, subBlockBounds.SizeY), mIndex, true);
                    if(mIndex > lastMIndex)    
                        {
                        lastMIndex = mIndex;
                        }

                    }

                if (mIndexIsPresent)
                    {
                    this.UpdateMaxMIndex(lastMIndex);
                    }
                else
                    {
                    // Example: three blocks without M become ROIs numbered 0, 1 and 2, and
                    // maxMIndex becomes at least 2.
                    mIndex = 0;
                    expItem.ClearROIList();

                    foreach (ImageSubBlock subBlock in imgSubBlocks)
                        {
                        var subBlockBounds = subBlock.Bounds;
                        expItem.AddROI(new Int32Rect(subBlockBounds.StartX, subBlockBounds.StartY, subBlockBounds.SizeX, subBlockBounds.SizeY), mIndex, false);
                        UpdateMaxMIndex(mIndex);
                        mIndex++;
                        }

                    }

                }
            
            /// <summary>
            /// Only dimensions with more than one index in the document take part in naming.
            /// Channels use their metadata names when UseChannelNames is on. M is added only when
            /// position naming is active and at least one M index was recorded.
            /// </summary>
            private void PrepareNamingDimensionInfo(ImageDocument imgDoc)
                {
                ExportNamingDimensionInfo info = new ExportNamingDimensionInfo();

                foreach (ImageDimension dim in imgDoc.Bounds.GetContainedDimensions(false))
                    {
                    var start = imgDoc.Bounds.GetStart(dim);
                    var size  = imgDoc.Bounds.GetSize(dim);

                    if (size > 1)
                        {
                        if ((dim == ImageDimension.C) && options.UseChannelNames)
                            {
                            info.AddChannelDimension(1, start, size, imgDoc.Metadata.Information.Image.Dimensions.Channels);
                            }
                        else
                            {
                            info.AddDimension(dim, 1, start, size);
                            }
                        }
                    }

                if(maxMIndex >= 0 && UseXYInNaming == true)
                    {
                    info.AddDimension(ImageDimension.M, 1, 0, maxMIndex + 1);
                    }

                namingDimensionInfo = info;
                }
            /// <summary>
            /// Restores the state of a freshly constructed object so that a rebuild cannot mix old
            /// and new items.
            /// </summary>
            private void Clear()
                {
                useXYinNamimg = false;
                options = null;
                exportItems = null;
                namingDimensionInfo = null;
                maxMIndex = int.MinValue;
                }

            private ExportItemInfo CreateExportItemInfo(ExportItem exportItem)
                {
                return new ExportItemInfo {
                    ChannelsEnabledInfo = exportItem.ChannelsEnabled,
                    ImageAccessor = exportItem.ImageAccessorFlat,
                    ROIList = exportItem.ROIList
                    };
                }

            /// <summary>
            /// Decides how the document is split. Scenes get per-scene regions only when there are
            /// several and they are not merged. The subset string is parsed only in subset
            /// selection mode, and composites reuse it only when their channel selection comes from
            /// the subset definition. Multichannel documents get distinct-channel items and
            /// composite items; the result is then filtered and sorted.
            /// </summary>
            private void Create(ImageAccessor subImg, ImageExporterOptions options)
                {
                SubsetBounds bounds = subImg.Bounds;
                SceneHelper sceneHelper = null;
                if (bounds.ValidS && bounds.SizeS > 1 && !options.MergeAllScenes)
                    {
                    sceneHelper = new SceneHelper(subImg);
                    }

                SubsetInfo subset = null;
                SubsetInfo mcSubset = null;
                if (options.ImageRangeSelectionMode == ImageExporterOptions.RangeSelectionMode.SubsetInfoString)
                    {
                    subset = new SubsetInfo(options.SubsetInfoString, IndexingMode.OneBasedInDocCoordinates);
                    }

                if (options.MCSelectionMode == MultichannelChannelSelectionMode.SubsetDefinition)
                    {
                    mcSubset = subset;
                    }

                if (bounds.IsMultiChannel)
                    {
                    AddDistinctChannels(subImg, options, sceneHelper, subset);

                    int minC, maxC;
                    // With a channel range from the subset, composite mode always gets a
                    // composite. The other modes add it only when the range spans more than one
                    // channel. Example: channels 2 to 2 in DistinctChannelsAndComposite mode give
                    // no composite.
                    if (mcSubset != null && mcSubset.GetMinMax(ImageDimension.C, out minC, out maxC))
                        {
                        if (options.MCMode == MultichannelMode.ChannelComposite)
                            {
                            AddMCComposite(subImg, options, sceneHelper, mcSubset);
                            }
                        else if (maxC > minC)
                            {
                            AddMCComposite(subImg, options, sceneHelper, mcSubset);
                            }
                        }
                    else
                        {
                        AddMCComposite(subImg, options, sceneHelper, mcSubset);
                        }

                    // Channels are left out of the filter because channel choice is already
                    // expressed by the enabled bits, and composite items span all channels in
                    // their bounds.
                    Filter(subset, new ImageDimension[] { ImageDimension.C });
                    }
                else
                    {
                    AddNoMultiChannel(subImg, options, sceneHelper);
                    Filter(subset, null);
                    }

                Sort(options.DimensionSequenceOrder);
                }

            /// <summary>
            /// Yields, per stored item, a raw pass and/or a display-settings pass according to the
            /// processing and multichannel modes. Raw is produced only for items with at most one
            /// enabled channel. AndComposite mode yields every item, ChannelComposite yields
            /// composites plus items whose bit array has length 1, and DistinctChannels yields
            /// non-composites plus those same items. It is evaluated lazily on each enumeration.
            /// </summary>
            public IEnumerable<ExportItemInfo> ExportItemsEnumerator
                {
                get
                    {
                    foreach (var exportItem in exportItems)
                        {
                        // only create RawExport-info if not multi channel         
                        if (((options.ProcessingMode & ProcessingModeFlags.Raw) == ProcessingModeFlags.Raw) && (!exportItem.ChannelsEnabled.IsMultiChannel()))
                            {                            
                            yield return new ExportItemInfo {
                                ChannelsEnabledInfo = exportItem.ChannelsEnabled,
                                ImageAccessor = exportItem.ImageAccessorFlat,
                                ROIList = exportItem.ROIList,
                                Type = ExportItemInfo.ExportTypes.RawExport
                                };
                            }

                        if ((options.ProcessingMode & ProcessingModeFlags.WithDisplaySettings) == ProcessingModeFlags.WithDisplaySettings)
                            {
                            if (options.MCMode == MultichannelMode.DistinctChannelsAndComposite)
                                {
                                yield return new ExportItemInfo {
                                    ChannelsEnabledInfo = exportItem.ChannelsEnabled,
                                    ImageAccessor = exportItem.ImageAccessorFlat,
                                    ROIList = exportItem.ROIList,
                                    Type = ExportItemInfo.ExportTypes.WithDisplaySettings
                                };
                                }
                            else if (options.MCMode == MultichannelMode.ChannelComposite)
                                {
                                // ChannelCount is the length of the bit array, StartC plus SizeC,
                                // so it equals 1 only for a single channel that starts at index 0.
                                if (exportItem.IsMultiChannelComposite || exportItem.ChannelsEnabled.ChannelCount == 1)
                                    {
                                    yield return new ExportItemInfo {
                                        ChannelsEnabledInfo = exportItem.ChannelsEnabled,
                                        ImageAccessor = exportItem.ImageAccessorFlat,
                                        ROIList = exportItem.ROIList,
                                        Type = ExportItemInfo.ExportTypes.WithDisplaySettings
                                    };
                                    }
                                }
                            if ((options.MCMode == MultichannelMode.DistinctChannels) && ((!exportItem.IsMultiChannelComposite) || (exportItem.ChannelsEnabled.ChannelCount == 1)))
                                {
                                yield return new ExportItemInfo {
                                    ChannelsEnabledInfo = exportItem.ChannelsEnabled,
                                    ImageAccessor = exportItem.ImageAccessorFlat,
                                    ROIList = exportItem.ROIList,
                                    Type = ExportItemInfo.ExportTypes.WithDisplaySettings
                                    };
                                }
                            }
                        }
                    }
                }

            /// <summary>
            /// Orders items dimension by dimension, in the configured sequence, looking only at
            /// dimensions present in the first item's bounds. For the channel dimension, distinct
            /// channels sort before composites, then by first enabled channel. For other dimensions
            /// items sort by start index. Items equal in every listed dimension compare as 0.
            /// </summary>
            private sealed class ExportItemsComparer : IComparer
                {
                IEnumerable<ImageDimension> sortOrderDimensions;

                public ExportItemsComparer(IEnumerable<ImageDimension> sortOrderDimensions)
                    {
                    this.sortOrderDimensions = sortOrderDimensions;
                    }
                #region IComparer Members

                public int Compare(object a, object b)
                    {
                    ExportItem expItemA = a as ExportItem;
                    ExportItem expItemB = b as ExportItem;

                    return Compare(expItemA, expItemB);
                    }

                int Compare(ExportItem expItemA, ExportItem expItemB)
                    {

                    foreach (var dim in sortOrderDimensions)
                        {
                        if (expItemA.ImageAccessorFlat.Bounds.Contains(dim))
                            {
                            if (dim == ImageDimension.C)        // For channel dimension also consider if it is the pseudo MC channel
                                {
                                bool isMCCompositeA = expItemA.IsMultiChannelComposite;
                                bool isMCCompositeB = expItemB.IsMultiChannelComposite;

                                if(isMCCompositeA && !isMCCompositeB)
                                    {
                                    // A composite item sorts after a distinct-channel item, so
                                    // composites follow the single channels.
                                    return 1;
                                    }
                                else if(!isMCCompositeA && isMCCompositeB)
                                    {
                                    return -1;
                                    }

                                int chA = expItemA.ChannelsEnabled.GetFirstEnabledChannelNo();
                                int chB = expItemB.ChannelsEnabled.GetFirstEnabledChannelNo();

                                if (chA < chB)
                                    {
                                    return -1;
                                    }
                                else if (chA > chB)
                                    {
                                    return 1;
                                    }

                                continue;
                                }

                            var startA = expItemA.ImageAccessorFlat.Bounds.GetStart(dim);
                            var startB = expItemB.ImageAccessorFlat.Bounds.GetStart(dim);

                            if (startA < startB)
                                {
                                return -1;
                                }
                            else if (startA > startB)
                                {
                                return 1;
                                }
                            }

                        }
                    
                    return 0;
                    }

                #endregion
                }

            private void Sort(IEnumerable<ImageDimension> sortOrderDimensions)
                {
                if (sortOrderDimensions != null)
                    {
                    // The list is wrapped so the non-generic comparer can sort it in place; this
                    // sort is not stable, so items that compare equal may change order. A null
                    // sequence keeps creation order.
                    ArrayList.Adapter(exportItems).Sort(new ExportItemsComparer(sortOrderDimensions));
                    }
                }

            /// <summary>
            /// Removes ExportItems whose ImageAccessor was in any dimension outside of the indices specified in the <paramref name="subsetInfo"/>.
            /// Lets say the <paramref name="subsetInfo"/> specifies a T index range of 5 to 10. Then the ImageAccessor's t index must be inside
            /// the range 5-10.
            /// </summary>
            private void Filter(SubsetInfo subsetInfo, ImageDimension[] dimsToExclude = null)
                {
                // Without a subset every item is kept.
                if (subsetInfo == null)
                    {
                    return;
                    }

                ExportUtilities.RemoveIf(exportItems, delegate(ExportItem expItem)
                    {
                    SubsetBounds bounds = expItem.ImageAccessorFlat.Bounds;

                    var containedDims = bounds.GetContainedDimensions(false);
                    // Only the start index of each dimension is checked, so an item that spans
                    // several indices is judged by its first one.
                    foreach (ImageDimension dim in containedDims)
                        {
                        if (dimsToExclude != null && Array.Exists(dimsToExclude, d => d == dim))
                            {
                            continue;
                            }

                        SubsetInfo.DimensionIndexSubset idxInfo = subsetInfo.FindIndexInfo(dim);
                        if (idxInfo != null)
                            {
                            int start = bounds.GetStart(dim);
                            if (!idxInfo.IsValidIndex(start))
                                {
                                return true;
                                }
                            }
                        }
                    // we are here only if not removed
                    return false;
                    });
                }

            /// <summary>
            /// Adds one set of items per channel that passes the subset, each enabling only that
            /// channel. This is skipped when composite-only output is wanted without raw export.
            /// </summary>
            private void AddDistinctChannels(ImageAccessor subImg, ImageExporterOptions options, SceneHelper sceneHelper, SubsetInfo subset)
                {
                // Not when composite requested, but MC not wanted
                if ((options.MCMode == MultichannelMode.ChannelComposite) && !((options.ProcessingMode & ProcessingModeFlags.Raw) == ProcessingModeFlags.Raw))
                    {
                    return;
                    }

                SubsetInfo.DimensionIndexSubset chIndex = null;
                if (subset != null)
                    {
                    chIndex = subset.FindIndexInfo(ImageDimension.C);
                    }


                for (int coord = subImg.Bounds.StartC; coord < subImg.Bounds.StartC + subImg.Bounds.SizeC; coord++)
                    {
                    // skip this index if some given subset doesn't contain it 
                    if (chIndex != null && !chIndex.IsValidIndex(coord))
                        {
                        continue;
                        }

                    ImageAccessorCollection imgColl;
                    // When scenes are merged, the accessors keep channel and scene together, so
                    // one item covers all scenes.
                    if (options.MergeAllScenes && subImg.Bounds.IsMultiScene)
                        {
                        imgColl = new ImageAccessorCollection();
                        subImg.AddImageAccessors(imgColl, subImg.Bounds, null, 0, new[] { ImageDimension.C, ImageDimension.S });
                        }
                    else
                        {
                        imgColl = subImg.Split3d(ImageDimension.C);
                        }

                    // The same split is produced on every pass; the channel an item exports is
                    // chosen through its enabled bit, not through its accessor bounds.
                    AddSubImgCollection(false, subImg.Bounds.StartC, subImg.Bounds.SizeC, imgColl, options, coord, null, sceneHelper);
                    }
                }


            /// <summary>
            /// Splits a single-channel document into 2D images; merging scenes removes Scene from
            /// the split dimensions, so scenes are not separated. Channel index 0 is the one
            /// enabled.
            /// </summary>
            private void AddNoMultiChannel(ImageAccessor subImg, ImageExporterOptions options, SceneHelper sceneHelper)
                {
                ImageAccessorCollection imgColl;
                if (options.MergeAllScenes)
                    {
                    var bounds = subImg.Bounds;
                    var dims = bounds.GetContainedDimensions(false);
                    List<ImageDimension> newDims = new List<ImageDimension>();
                    foreach (var dim in dims)
                        {
                        if (dim != ImageDimension.S)
                            {
                            newDims.Add(dim);
                            }
                        }

                    imgColl = subImg.Split2d(bounds, newDims.ToArray());
                    }
                else
                    {
                    imgColl = subImg.Split2d(subImg.Bounds);
                    }

                AddSubImgCollection(false, subImg.Bounds.StartC, 1, imgColl, options, 0, null, sceneHelper);
                }


            /// <summary>
            /// Adds composite items that combine several channels. There are none when the mode is
            /// exactly Raw or when only distinct channels are wanted.
            /// </summary>
            private void AddMCComposite(ImageAccessor subImg, ImageExporterOptions options, SceneHelper sceneHelper, SubsetInfo subset)
                {
                if (options.ProcessingMode == ProcessingModeFlags.Raw || options.MCMode == MultichannelMode.DistinctChannels)
                    {
                    return;
                    }


                ImageAccessorCollection imgColl;
                if (options.MergeAllScenes && subImg.Bounds.IsMultiScene)
                    {
                    imgColl = new ImageAccessorCollection();
                    subImg.AddImageAccessors(imgColl, subImg.Bounds, null, 0, new[] { ImageDimension.C, ImageDimension.S });
                    }
                else
                    {
                    imgColl = subImg.Split3d(ImageDimension.C);
                    }

                // Channel number -1 tells AddSubImgCollection to enable channels by group or by
                // subset and not a single one.
                AddSubImgCollection(true, subImg.Bounds.StartC, subImg.Bounds.SizeC, imgColl, options, -1, subset, sceneHelper);
                }

            /// <summary>
            /// Wraps each accessor of the collection in an item and gives it ROIs. One
            /// enabled-channel object is shared by all items of a call. The ROI is the pan-and-zoom
            /// ROI when valid and scenes are not split, the covered region of the scene when a
            /// scene helper knows it, and otherwise the accessor rectangle. The tile option then
            /// turns it into one ROI, retiled ROIs or existing tiles; any other tile option adds
            /// none, and such items are dropped.
            /// </summary>
            private void AddSubImgCollection(bool isMCComposite, int startC, int sizeC, ImageAccessorCollection subImgColl, ImageExporterOptions options, int channelNo, SubsetInfo subset = null, SceneHelper sceneHelper = null)
                {
                int endChannel = startC + sizeC;
                // The length covers absolute channel numbers up to the last channel, so bits can
                // be set by document index.
                ChannelsEnabledInfo chEnabledInfo = new ChannelsEnabledInfo(endChannel);

                if (channelNo >= 0)
                {
                    chEnabledInfo.SetChannelEnabled(channelNo, true);
                }
                else if (options.MCSelectionMode == MultichannelChannelSelectionMode.AllChannels)
                {
                    chEnabledInfo.SetChannelsInRange(startC, sizeC, true);
                }
                else
                {
                    SetChannelsEnabledAsInSubset(chEnabledInfo, subset);
                }

                foreach (ImageAccessor subImg in subImgColl)
                    {

                    // calculate ROI
                    Int32Rect rectBoundsM = ExportUtilities.GetInt32RectFromImageAccessor(subImg);
                    Int32Rect rectROI;
                    if (options.PanAndZoom.IsROIValid() && sceneHelper == null)
                        {
                        rectROI = options.PanAndZoom.ROI.Value; ;
                        }
                    else if (sceneHelper != null)
                        {
                        int indexS = subImg.Bounds.StartS;
                        SceneInfo info;
                        if (sceneHelper.GetRegionForScene(indexS, out info))
                            {
                            rectROI = info.CoveredRegion;
                            }
                        else
                            {
                            rectROI = rectBoundsM;
                            }
                        }
                    else
                        {
                        rectROI = rectBoundsM;
                        }

                    var exportItem = new ExportItem(subImg, chEnabledInfo);

                    exportItem.IsMultiChannelComposite = isMCComposite;
                    if(options.TileOption == ImageExporterOptions.TileExportOption.ExportNewTilesRelative)
                        { 
                        if (options.IsRetilingRequired)
                            {
                            AddRetilingROIs(rectROI, options.ReTileOptions, exportItem);
                            }
                        else
                            {
                            exportItem.AddROI(rectROI);
                            }
                        }
                    else if(options.TileOption == ImageExporterOptions.TileExportOption.ExportTileAsIs)
                        {
                        AddExistingTiles(rectROI, exportItem);
                        }

                    // Items that ended up without ROIs are not added.
                    AddExportItem(exportItem);
                    }
                }

            /// <summary>
            /// Adds the item if its ROI list is not empty.
            /// </summary>
            private void AddExportItem(ExportItem expItem)
                {
                if ((expItem.ROIList != null) && (expItem.ROIList.Count > 0))
                    {
                    exportItems.Add(expItem);
                    }
                }
            /// <summary>
            /// Splits a ROI into a grid of overlapping tiles with M numbers in row-major order. The
            /// overlap percentage is capped at 50. The tile width w solves C*w - (C-1)*w*p = W.
            /// Example: W 1000, three columns, 20 percent: w = 1000/2.6 = 384.6 and step 307.7,
            /// giving starts 0, 308, 615 and widths 385, 384, 385 after rounding.
            /// </summary>
            private void AddRetilingROIs(Int32Rect rectROI, ImageExporterOptions.ReTilingOptions retileopts, ExportItem expItem)
                {
                       
                double px = ((double)retileopts.OverlapX / 100);
                double py = ((double)retileopts.OverlapY / 100);

                if (px > 0.5)
                    px = 0.5;

                if (py > 0.5)
                    py = 0.5;

                double newWidth = rectROI.Width / (retileopts.ColumnCount - (retileopts.ColumnCount - 1) * px);
                double newHeight = rectROI.Height / (retileopts.RowCount - (retileopts.RowCount - 1) * py);

                // This is the overlap in pixels; subtracting it from the tile size gives the step
                // between neighbouring tiles.
                double newValidWidth = newWidth * px;
                double newValidHeight = newHeight * py;

                Rect roi = new Rect();
                roi.Width = newWidth; roi.Height = newHeight;
                int mindex = 0;
                for (int row = 0; row < retileopts.RowCount; row++)
                    {
                    roi.Y = rectROI.Y + row * (newHeight - newValidHeight);
                    for (int col = 0; col < retileopts.ColumnCount; col++)
                        {
                        roi.X = rectROI.X + col * (newWidth - newValidWidth);

                        var dx = (int)Math.Round(roi.X);
                        var dy = (int)Math.Round(roi.Y);

                        // Both edges are rounded separately, so neighbouring tiles meet the
                        // overlap without gaps, and widths may differ by one pixel.
                        Int32Rect crop = new Int32Rect() { X = dx, Y = dy, Width = (int)Math.Round(roi.BottomRight.X - dx), Height = (int)Math.Round(roi.BottomRight.Y - dy) };

                        // The running index only numbers the tiles for naming, so it is marked as
                        // not coming from a stored tile.
                        expItem.AddROI(crop, mindex, false);
                        UpdateMaxMIndex(mindex);
                        mindex++;
                        }
                    }
                }
            
            /// <summary>
            /// Keeps the maximum of all M indices added so far; PrepareNamingDimensionInfo reads
            /// the result.
            /// </summary>
            private void UpdateMaxMIndex(int indexM)
                {
                if (maxMIndex < indexM)
                    {
                    maxMIndex = indexM;
                    }
                }

            private struct SceneInfo
                {
                public SceneInfo(Int32Rect rect)
                    : this()
                    {
                    CoveredRegion = rect;
                    }

                public Int32Rect CoveredRegion { get; private set; }
                }

            /// <summary>
            /// Maps each scene index to the bounding rectangle of all its sub-blocks, so a scene's
            /// export ROI covers exactly the area that holds data.
            /// </summary>
            private class SceneHelper
                {
                Dictionary<int, SceneInfo> sceneInfos;
                public SceneHelper(ImageAccessor imageAccessor)
                    {
                    Init(imageAccessor);
                    }

                /// <summary>
                /// Returns false with a default region when no scene was recorded or the index is
                /// unknown.
                /// </summary>
                public bool GetRegionForScene(int indexS, out SceneInfo sceneInfo)
                    {
                    sceneInfo = default(SceneInfo);

                    if (sceneInfos == null)
                        return false;

                    return sceneInfos.TryGetValue(indexS, out sceneInfo);
                    }

                public void Init(ImageAccessor imageAccessor)
                    {
                    var startS = imageAccessor.Bounds.StartS;
                    var endS = imageAccessor.Bounds.SizeS + startS;

                    // Only the scene range is set on these bounds, so each scene accessor keeps
                    // the other dimensions of the source.
                    SubsetBounds boundS = new SubsetBounds();
                    boundS.SizeS = 1;
                    for (int indexS = startS; indexS < endS; indexS++)
                        {
                        boundS.StartS = indexS;
                        ImageAccessor accessor = imageAccessor.CreateAccessor(boundS);
                        SceneInfo sceneInfo = new SceneInfo(CalcRegionCovered(accessor.GetSubBlocks()));

                        AddSceneInfo(indexS, sceneInfo);
                        }
                    }

                /// <summary>
                /// Unions the sub-block rectangles using inclusive maximum edges. Example: blocks
                /// (0,0,100,100) and (90,50,100,100) give maxima 189 and 149, so the result is
                /// (0,0,190,150). A null or empty collection gives an all-zero rectangle.
                /// </summary>
                private static Int32Rect CalcRegionCovered(ImageSubBlockCollection subBlocks)
                    {
                    Int32Rect boundsSB = new Int32Rect();
                    if (subBlocks != null && subBlocks.Count > 0)
                        {
                        var cnt = subBlocks.Count;

                        SubsetBounds boundSB = subBlocks[0].Bounds;

                        int minx, maxx, miny, maxy;

                        minx = boundSB.StartX;
                        maxx = boundSB.SizeX - 1 + boundSB.StartX;
                        miny = boundSB.StartY;
                        maxy = boundSB.SizeY - 1 + boundSB.StartY;



                        for (int i = 1; i < cnt; i++)
                            {
                            boundSB = subBlocks[i].Bounds;
                            var startx = boundSB.StartX;
                            if (minx > startx) minx = startx;

                            var endx = boundSB.SizeX - 1 + boundSB.StartX;
                            if (maxx < endx) maxx = endx;

                            var starty = boundSB.StartY;
                            if (miny > starty) miny = starty;

                            var endy = boundSB.SizeY - 1 + boundSB.StartY;
                            if (maxy < endy) maxy = endy;
                            }

                        boundsSB.X = minx;
                        boundsSB.Y = miny;
                        boundsSB.Width = maxx - minx + 1;
                        boundsSB.Height = maxy - miny + 1;

                        }
                    return boundsSB;
                    }

                void AddSceneInfo(int indexS, SceneInfo sceneInfo)
                    {
                    if (sceneInfos == null)
                        sceneInfos = new Dictionary<int, SceneInfo>();

                    // Each scene index is added once per Init run; Dictionary.Add throws on a
                    // duplicate key.
                    sceneInfos.Add(indexS, sceneInfo);
                    }
                }

            /// <summary>
            /// Counts ROIs, not items, of non-composite items; it backs
            /// TotalNumberOfDistinctImages.
            /// </summary>
            private int CalculateTotalNumberOfDistinctChannels()
                {
                int total = 0;
                foreach (var item in exportItems)
                    {
                    if (item.IsMultiChannelComposite == false)
                        {
                        total += item.ROIList.Count;
                        }
                    }

                return total;
                }

            private int CalculateTotalNumberOfMCComposites()
                {
                int total = 0;
                foreach (var item in exportItems)
                    {
                    if (item.IsMultiChannelComposite == true)
                        {
                        total += item.ROIList.Count;
                        }
                    }

                return total;
                }


            /// <summary>
            /// One accessor with its enabled channels and its ROIs. The ROI list stays null until
            /// the first AddROI, and ClearROIList makes it null again; AddExportItem drops items in
            /// either of these states.
            /// </summary>
            private class ExportItem
                {
                public ExportItem(ImageAccessor imageAccessor, ChannelsEnabledInfo channelsEnabled)
                {
                    ImageAccessorFlat = imageAccessor;
                    ROIList = null;
                    this.ChannelsEnabled = channelsEnabled;
                }

                public bool IsMultiChannelComposite { get; set; }

                public ImageAccessor ImageAccessorFlat { get; set; }
                
                /// <summary>
                /// A (possibly) empty list of <see cref="ROIInfo"/>. Must be created on demand.
                /// </summary>
                public List<ROIInfo> ROIList { get; private set; }

                public ChannelsEnabledInfo ChannelsEnabled { get; private set; }
                public void AddROI(Int32Rect rect)
                    {
                    if (ROIList == null)
                        ROIList = new List<ROIInfo>();
                    ROIList.Add(new ROIInfo(rect));
                    }

                public void AddROI(Int32Rect rect, int indexM, bool mIndexOriginatesFromTilePosition)
                    {
                    if (ROIList == null)
                        ROIList = new List<ROIInfo>();
                    ROIList.Add(new ROIInfo(rect, indexM, mIndexOriginatesFromTilePosition));
                    }

                /// <summary>
                /// Reports whether any ROI carries the given M index; a null list gives false.
                /// </summary>
                public bool CheckIfMIsPresent(int indexM)
                    {
                    if (ROIList == null)
                        return false;

                    if (ROIList.Any(roiInfo => roiInfo.MIndex != null && roiInfo.MIndex.Value == indexM))
                        return true;

                    return false;
                    }
                public void ClearROIList()
                   {
                   ROIList = null;
                   }

                }
         
            }


        /// <summary>
        /// Everything needed to render and name one image: the accessor narrowed to the ROI, the
        /// display setting, an optional stored sub-block, the mode, graphics layers, the M index
        /// and the brightfield flag.
        /// </summary>
        private sealed class ProcessSingleImgInfo
        {

            public enum ProcessingMode
            {
                RawExport,
                WithDisplaySettings
            }

            /// <summary>
            /// Assigns every property from other, so the tile callback can replace ImageAccessor
            /// and ImgSubBlock on the copy without changing the original.
            /// </summary>
            public ProcessSingleImgInfo(ProcessSingleImgInfo other)
                {
                this.ImageAccessor = other.ImageAccessor;
                this.DisplaySettings = other.DisplaySettings;
                this.ImgSubBlock = other.ImgSubBlock;
                this.Processing = other.Processing;
                this.GraphicLayer = other.GraphicLayer;
                this.MIndex = other.MIndex;
                this.IsBrightFiled = other.IsBrightFiled;
                }

            public ProcessSingleImgInfo()
                {
                
                }
            public ImageAccessor ImageAccessor { get; set; }
            public DisplaySetting DisplaySettings { get; set; }
            public ImageSubBlock ImgSubBlock { get; set; }
            public ProcessingMode Processing { get; set; }
            public GraphicLayerCollection GraphicLayer { get; set; }
            public int? MIndex { get; set; }
            public bool IsBrightFiled { get; set; }

        }

        /// <summary>
        /// State shared by all images of one export: the overwrite flag switched on by
        /// HandleExportError, and the stream time advanced after each written image.
        /// </summary>
        private sealed class ExportState
           {
            public bool Overwrite { get; set; }

            ulong streamTime;
            public ulong StreamTime { get { return streamTime; } set { streamTime = value;} }

            }

        /// <summary>
        /// Result of an export step: the status, plus the exception that caused a FatalError, or
        /// null.
        /// </summary>
        public struct ExecState
            {
            /// <summary>
            /// Initializes a new instance of the <see cref="ExecState"/> struct.
            /// </summary>
            /// <param name="status">The status.</param>
            public ExecState(ExecStatus status)
                : this(status, null)
                {
                }

            /// <summary>
            /// Initializes a new instance of the <see cref="ExecState"/> struct.
            /// </summary>
            /// <param name="status">The status.</param>
            /// <param name="exception">The exception.</param>
            public ExecState(ExecStatus status, Exception exception)
                {
                this.status = status;
                this.exception = exception;

                }

            /// <summary>
            /// Gets the status.
            /// </summary>
            /// <value>The status.</value>
            public ExecStatus Status { get { return status; } }
            private ExecStatus status;

            /// <summary>
            /// Gets the exception.
            /// </summary>
            /// <value>The exception.</value>
            public Exception Exception { get { return exception; } }
            private Exception exception;

            }

        /// <summary>
        /// Renders the raw pixels of one channel. The last selected channel in the display setting
        /// is used, and null is returned when none is selected. The channel mapping is cloned and
        /// reset so the shared setting stays untouched. A default transparency is set when none
        /// exists. Pixels come from the matched stored sub-block when present, otherwise from the
        /// accessor narrowed to that channel.
        /// </summary>
        private BitmapSource CreateRawBitmapSource(ProcessSingleImgInfo info, PixelFormat destPixelFmt)
            {
            BitmapSource bmpSource = null;

            int chSelected = -1;

            for (int i = 0; i < info.DisplaySettings.Channels.Count; i++)
                {
                if (info.DisplaySettings.Channels[i].IsSelected)
                    chSelected = i;
                }

            if (chSelected < 0)
                return null;

            DataMapping mapping = info.DisplaySettings.Channels[chSelected].Clone();
            // The reset works on the clone, so the document's display mapping stays unchanged.
            mapping.Reset(0, 1);

            if (mapping.TransparencyInfo == null)
            {
                if (info.IsBrightFiled == true)
                {
                    // Brightfield images get an upper threshold of 252 on each color component,
                    // other images a lower threshold of 3; any transparency already in the mapping
                    // is kept.
                    mapping.TransparencyInfo = new TransparencyInfo { Blue = 252, Red = 252, Green = 252, IsLowerThreshold = false };
                }
                else
                {
                    mapping.TransparencyInfo = new TransparencyInfo { Blue = 3, Red = 3, Green = 3, IsLowerThreshold = true };
                }
            }
            if (info.ImgSubBlock == null)
                {
                SubsetBounds bnds = new SubsetBounds(info.ImageAccessor.Bounds);

                // The channel index chosen above replaces the accessor's channel range, so only
                // that channel is rendered.
                bnds.StartC = chSelected;
                bnds.SizeC = 1;
                ImageAccessor acc =  info.ImageAccessor.CreateAccessor(bnds);
                  
                bmpSource = ExportUtilities.CreateRawBitmapSource(acc, ExportUtilities.CalcZoom(ExportUtilities.GetInt32RectFromImageAccessor(acc), Options), mapping, destPixelFmt);
                }
            else
                {
                bmpSource = ExportUtilities.CreateRawBitmapSource(info.ImgSubBlock, ExportUtilities.CalcZoom(ExportUtilities.GetInt32RectFromSubBlock(info.ImgSubBlock), Options), mapping, destPixelFmt);
                }


            return bmpSource;
            }

        /// <summary>
        /// Renders through display settings and converts the result with FormatConvertedBitmap only
        /// when its format differs from the requested one.
        /// </summary>
        private BitmapSource CreateWithDisplaySettingsBitmapSource(ProcessSingleImgInfo info, PixelFormat destPixelFmt)
            {
            BitmapSource bitmapSource = CreateWithDisplaySettingsBitmapSource(info);
            if (bitmapSource.Format != destPixelFmt)
                {
                BitmapSource tmp = new FormatConvertedBitmap(bitmapSource, destPixelFmt, null, 0);
                
                return tmp;
                }

            return bitmapSource;
            }

        /// <summary>
        /// Stands in for a ROI without pixel data: the cached 1x1 bitmap, white for brightfield and
        /// black otherwise, scaled up to the output size. Example: 512 by 512 at zoom 0.5 yields a
        /// 256 by 256 image.
        /// </summary>
        private BitmapSource CreateBitmapSourceForNoPixelData(ProcessSingleImgInfo info)
            {
            Int32Rect rect = ExportUtilities.GetInt32RectFromImageAccessor(info.ImageAccessor);
            BitmapSource source = Get1x1BitmapSourceForNoPixelData(info.IsBrightFiled ? 255 : 0);
            double zoom = ExportUtilities.CalcZoom(ExportUtilities.GetInt32RectFromImageAccessor(info.ImageAccessor), Options);
            ScaleTransform scale = new ScaleTransform(rect.Width * zoom, rect.Height * zoom, 0.5, 0.5);
            return new TransformedBitmap(source, scale);
            }

        /// <summary>
        /// Renders the accessor through its display settings at the export zoom and, when layers
        /// are given, draws the graphics over it. ROIs whose enabled channels have no pixels get a
        /// uniform fill instead.
        /// </summary>
        private BitmapSource CreateWithDisplaySettingsBitmapSource(ProcessSingleImgInfo info)
            {
            if (!HasImagePixelsWithDisplaySettings(info))
                {
                return CreateBitmapSourceForNoPixelData(info);
                }

            BitmapSource bitmapSource;
            double zoom = ExportUtilities.CalcZoom(ExportUtilities.GetInt32RectFromImageAccessor(info.ImageAccessor), Options);
            try
                {
                bitmapSource = info.ImageAccessor.GetBitmapSource(null, info.DisplaySettings, zoom);
                }
            catch (ArgumentOutOfRangeException)
                {
                // A range error from the rendering call is rethrown as OutOfMemoryException;
                // callers turn any exception into a failed export.
                throw new OutOfMemoryException("ImageAccessor.GetBitmapSource failed.");
                }

            if (info.GraphicLayer == null)
                {
                return bitmapSource;
                }

            SubsetBounds bounds = info.ImageAccessor.Bounds;
            // The region in document pixel coordinates that the bitmap shows; RenderUtils uses it
            // with the zoom to place the graphics.
            Rect roi = new Rect
                {
                X = bounds.GetStart(ImageDimension.X),
                Y = bounds.GetStart(ImageDimension.Y),
                Width = bounds.GetSize(ImageDimension.X),
                Height = bounds.GetSize(ImageDimension.Y)
                };

            BitmapSource bitmapSrcMergedImage;
            RenderGraphicsLayer(bitmapSource, roi, info.GraphicLayer, zoom, out bitmapSrcMergedImage);
            return bitmapSrcMergedImage;
            }

        /// <summary>
        /// Picks the output pixel format. Display-settings output is always Bgr24. Raw output keeps
        /// the source depth when the writer supports it: Gray8 as Gray8, Gray16 as Gray16, then
        /// Rgb48, then Gray8, Float as Gray32Float, Bgr48 as Rgb48. Anything unsupported, and any
        /// writer without a format list, gets Bgr24.
        /// </summary>
        private PixelFormat DetermineDestBitmapSourceFormat(ProcessSingleImgInfo info)
            {
            IExportImageWriter iw = this.ImageWriter;
            PixelFormat destPixelFmt = PixelFormats.Bgr24;

            if(info.Processing != ProcessSingleImgInfo.ProcessingMode.RawExport)
                {
                return destPixelFmt;
                }

            ImageWriterCapabilities capabilities = iw.Capabilities;

            var accessorPixelFmt = info.ImageAccessor.PixelType;

            if (capabilities.Pixelfmts != null)
                {

                switch (accessorPixelFmt)
                    {
                    case PixelType.Gray8:
                        {
                        if (capabilities.Pixelfmts.Contains(PixelFormats.Gray8))
                            {
                            // Returning here skips the final return; the outcome equals setting
                            // the format and breaking.
                            return PixelFormats.Gray8;
                            }

                        break;
                        }

                    case PixelType.Gray16:
                        {
                        if (capabilities.Pixelfmts.Contains(PixelFormats.Gray16))
                            {
                            destPixelFmt = PixelFormats.Gray16;
                            break;
                            }

                        if (capabilities.Pixelfmts.Contains(PixelFormats.Rgb48))
                            {
                            destPixelFmt = PixelFormats.Rgb48;
                            break;
                            }

                        if (capabilities.Pixelfmts.Contains(PixelFormats.Gray8))
                            {
                            destPixelFmt = PixelFormats.Gray8;
                            break;
                            }

                        break;
                        }

                    case PixelType.Gray32Float:
                        {
                        if (capabilities.Pixelfmts.Contains(PixelFormats.Gray32Float))
                            {
                            destPixelFmt = PixelFormats.Gray32Float;
                            break;
                            }

                        break;
                        }

                    case PixelType.Bgr48:
                        {
                        if (capabilities.Pixelfmts.Contains(PixelFormats.Rgb48))
                            {
                            destPixelFmt = PixelFormats.Rgb48;
                            break;
                            }

                        break;
                        }

                    default:
                        {
                        destPixelFmt = PixelFormats.Bgr24;
                        break;
                        }

                    }
                }

            return destPixelFmt;
            }

        /// <summary>
        /// Returns true as soon as any enabled channel has a sub-block that holds pixels within the
        /// accessor; with no enabled channel the answer is false.
        /// </summary>
        private static bool HasImagePixelsWithDisplaySettings(ProcessSingleImgInfo info)
            {
            var enabledChannels = CreateChannelsEnabledList(info.DisplaySettings); ;
            if (enabledChannels == null)
                {
                return false;
                }

            SubsetBounds channelBound = new SubsetBounds();
            channelBound.SizeC = 1;
            foreach (var chIdx in enabledChannels)
                {
                channelBound.StartC = chIdx;

                var subBlocks = info.ImageAccessor.GetSubBlocks(channelBound);
                if (ExportUtilities.HasSubBlockCollectionPixels(subBlocks))
                    {
                    return true;
                    }

                }
            return false;
            }

        /// <summary>
        /// Packs the background bitmap, ROI, layers and zoom into one RenderInfo and gets back a
        /// new bitmap with the graphics drawn over the background.
        /// </summary>
        private static void RenderGraphicsLayer(BitmapSource backGround, Rect roi, GraphicLayerCollection glc, double zoom, out BitmapSource bitmapSrcMergedImage)
            {
            RenderUtils.RenderInfo renderInfo = new RenderUtils.RenderInfo();
            renderInfo.BackGround = backGround;
            renderInfo.ROI = roi;
            renderInfo.GraphicLayers = glc;
            renderInfo.Zoom = zoom;

            bitmapSrcMergedImage = RenderUtils.Render(renderInfo);
            }

        /// <summary>
        /// Only the fixed-frame-duration mode advances the stream time. In every other mode it
        /// stays at its starting value for the whole export.
        /// </summary>
        private void IncrementStreamTime()
        {
            if (Options.VideoExportSettingsValid)
            {
                
                VideoExportSettings videoExportSettings = Options.VideoExportSettings;
                if (videoExportSettings.FrameRateMatchingMode == VideoExportSettings.FramerateMatchingMode.FixedFrameDuration)
                {
                    const double conversionFactor = 300;
                    // Each image adds the fixed duration times 300; for example, 3600 adds
                    // 1,080,000.
                    exportState.StreamTime += (ulong)(Options.VideoExportSettings.SourceFrameDurationFixed * conversionFactor);
                }
            }
        }

        /// <summary>
        /// OK lets the export go on; UserAborted and FatalError both stop DoCore at the current
        /// image, and FatalError comes with the exception that caused it.
        /// </summary>
        public enum ExecStatus
            {
            OK,

            UserAborted,

            FatalError
            }

        }
      
    }

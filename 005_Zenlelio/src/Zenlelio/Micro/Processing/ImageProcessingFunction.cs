/*
 * Base for image processing functions that run per image subset and per tile. PreExecuteOverride
 * resets state, runs class data checks and freezes image events for async runs. It then
 * initializes outputs by image kind and splits inputs and outputs into per-loop accessor
 * collections. InternalExecuteCore repeats ExecuteCore, which walks those collections and sends
 * each loop to 2d or 3d tile processing through a shared context factory; progress flows through
 * SetTileProgress, AdjustStepPercentage and SetProgressCore. PostExecuteOverride unfreezes images,
 * copies temporary in-place outputs back, removes skipped channels and resets state. Parameters
 * are stored to XML by reflection, and a sorted parameter-string snapshot drives reuse of the last
 * result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Threading;
using System.Windows;
using System.Xml;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Diagnostics;
using CyriTix;
using CyriTix.Primitives;
using CyriTix.View;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing.Internal;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Abstract base class for all image processing functions in the Micro Processing Framework or Microscope Accuquisition System.
    /// </summary>
    [ImageProcessing(1, 1, AffectedImageParts.Pixels, CanProcessRois = false)]
    public abstract partial class ImageProcessingFunction : FunctionBase, IExecute2d, IExecute3d, IExecute, IXPersistable
    {
        #region Private class members

        /// <summary>
        /// The storage element name of the last successful parameter set.
        /// </summary>
        public const string LastSuccessfulParameterSetName = "LastSuccessfulParameterSet";

        /// <summary>
        /// Static, so one counter is shared by every instance; InternalExecuteCore checks it for
        /// null before each use.
        /// </summary>
        private static readonly LiveInfoItem numFunctionCallsCounter = LiveInfoItems.Open(
            LiveInfoCategories.Processing,
            LiveInfoCategories.ProcessingCounters.NumFunctionCalls);

        /// <summary>
        /// Receives the Elapsed ticks after each InternalExecuteCore run, next to the call counter
        /// above.
        /// </summary>
        private static readonly LiveInfoItem functionCallTicksCounter = LiveInfoItems.Open(
            LiveInfoCategories.Processing,
            LiveInfoCategories.ProcessingCounters.FunctionCallTicks);

        private bool writeBackModifiedParameters = true;
        private ImageDimension processingDimension;
        private Image2dTileMode tileMode;
        private Image3dTileMode blockMode;
        private ImageSubsetSplitMode imageAccessorSplitMode;
        /// <summary>
        /// Starts at 1 and is set back to 1 by ResetInternalState; SetProgressCore divides by it to
        /// share 100 percent among the loops.
        /// </summary>
        private int totalLoopCount = 1;

        private ImageAccessor currentImageAccessor;
        private int currentLoopIndex;
        /// <summary>
        /// The floor under step progress: AdjustStepPercentage never reports less than this, and
        /// SetTileProgress sets it to -1 when a new tile count arrives.
        /// </summary>
        private int lastStepPercentage = -1;
        private ObservableCollection<IImage> inputImages;
        private ObservableCollection<IImage> outputImages;
        private SubsetBounds roiBounds;

        private bool canExecuteSyncOnly;
        private bool hasInput = true;
        private bool canRoiProcessing = true;
        /// <summary>
        /// KeepValues leaves the area outside the ROI as it is; the InitializeOutputs methods act
        /// only on Mean, ReferenceValues and None.
        /// </summary>
        private RoiExterior roiExterior = RoiExterior.KeepValues;

        /// <summary>
        /// -1 means no specific channel; the overrule index, when 0 or more, replaces any channel
        /// index passed to Get/SetChannelParameterValue.
        /// </summary>
        private int multiChannelParameterIndex = -1;
        private int overruleMultiChannelParameterIndex = -1;
        private bool doNotIntersectInputBoundaryDimensions;
        private bool wantImageAccessors;

        /// <summary>
        /// Default pixels per tile; GetOptimalBlockSize and the factory's memory check can only
        /// lower it.
        /// </summary>
        private int tileSize = 1000000;
        private bool acceptTileSize;
        /// <summary>
        /// Twice the processor count by default; shared contexts take the minimum of this and their
        /// own count.
        /// </summary>
        private int maxThreadCount = Environment.ProcessorCount * 2;
        private bool useTiling = true;

        /// <summary>
        /// DefaultDeAllocation takes this lock, so two calls cannot walk the accessors and free
        /// memory at the same time.
        /// </summary>
        private readonly object deallocationLock = new object();
        /// <summary>
        /// Starts at 1 so AdjustStepPercentage does no tile scaling until SetTileProgress reports a
        /// real total.
        /// </summary>
        private int tilesTotal = 1;

        /// <summary>
        /// Temporary outputs used when an output is also an input and CanProcessInplace is false;
        /// indexed like outputImages and copied back and disposed in PostExecuteOverride.
        /// </summary>
        private IImage[] inplaceOutputs;
        private bool canProcessInplace;
        private int tilesProcessed;

        private bool runCoreLoopOnIntersectedBounds = true;
        private ImageAccessorCollection[] inputImageAccessorCollections;
        private ImageAccessorCollection[] outputImageAccessorCollections;
        /// <summary>
        /// Per channel, true when the channel falls outside a wrapper's channel range; GetSkipped
        /// merges it with the per-channel SkipChannel mode.
        /// </summary>
        private bool[] skipChannels;
        /// <summary>
        /// Holds the cancel handle and the unpaused handle during InternalExecuteCore; CheckCancel
        /// waits on them and skips waiting when this is null.
        /// </summary>
        private WaitHandle[] paused;

        /// <summary>
        /// Cached by the SharedContextFactory property and rebuilt when ProcessingDimension
        /// switches between None and a third dimension.
        /// </summary>
        private ISharedContextFactory contextFactory;
        /// <summary>
        /// Sorted strings from GetParameterValues, taken after the last completed run; compared
        /// with fresh values to decide whether a result can be reused.
        /// </summary>
        private string[] lastSuccessfulParameterSet;
        private bool useDirtyHandling = true;

        /// <summary>
        /// Fires when the Image processing functions sends its first event
        /// </summary>
        public event EventHandler InitializationCompleted;

        /// <summary>
        /// Disables executing classdatachecks on the fucntions.
        /// </summary>
        public bool DisableDataChecks { get; set; }

        /// <summary>
        /// Disables FunctionPropertyAttributes 
        /// To not display custom native properties in the Property Grid or Micro Image Pro.
        /// </summary>
        public bool DisableAttributes { get; set; }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageProcessingFunction"/> class.
        /// </summary>
        protected ImageProcessingFunction()
            : base()
        {
            // Pairs each mode with its display text; used as the list metadata of the per-channel
            // ChannelProcessingMode parameter.
            MetadataListItemCollection channelProcessingModeMetadata = new MetadataListItemCollection(new object[]
                {
                    ChannelProcessingMode.CopyChannel, "@AdjustPerChannelFlag_Copy|Copy",
                    ChannelProcessingMode.ProcessChannel, "@AdjustPerChannelFlag_Execute|Execute",
                    ChannelProcessingMode.SkipChannel, "@AdjustPerChannelFlag_Skip|Skip"
                });

            // The metadata entry must exist before the property below is set, because the setter
            // writes into this per-channel store.
            base.Metadata.Add(
                new ImageProcessingFunctionPropertyMetadata(
                    "ChannelProcessingMode",
                    "ProcessingFunctionProperty_AdjustPerChannelFlag",
                    channelProcessingModeMetadata,
                    ChannelProcessingMode.ProcessChannel,
                    ShowAllMode.ShowNever));

            // Goes through the property so the value lands in the metadata for the current channel
            // index, which is -1 at construction.
            this.ChannelProcessingMode = ChannelProcessingMode.ProcessChannel;

            inputImages = new ObservableCollection<IImage>();
            outputImages = new ObservableCollection<IImage>();
            // Adding or replacing inputs resizes every per-channel parameter list to the new
            // channel count.
            this.inputImages.CollectionChanged += InputImagesCollectionChanged;
            this.outputImages.CollectionChanged += OutputImagesCollectionChanged;
            // 75 percent is where DefaultDeAllocation starts freeing memory; GetOptimalBlockSize
            // uses the same share of free memory.
            this.MaxMemoryLoadPercentage = 75;

            // When an ImageProcessingAttribute is found, its flags set ROI support, sync-only mode
            // and dirty handling; otherwise the field defaults stay.
            ImageProcessingAttribute attribute = this.GetImageProcessingAttribute();
            if (attribute != null)
            {
                this.CanRoiProcessing = attribute.CanProcessRois;
                this.CanExecuteSyncOnly = !attribute.CanExecuteAsync;
                this.UseDirtyHandling = attribute.CanUseDirtyHandling;
            }
        }

        #region Public properties

        /// <summary>
        /// Gets or sets a value indicating whether concurrency is disabled.
        /// </summary>
        public static bool DisableConcurrency { get; set; }

        /// <summary>
        /// Gets or sets the maximum memory load percentage.
        /// </summary>
        /// <value>The maximum memory load percentage.</value>
        public int MaxMemoryLoadPercentage { get; set; }

        /// <summary>
        /// Will be triggered when the ChannelIndex used for modifying the parameters has changed
        /// </summary>
        public event EventHandler ChannelIndexChanged = delegate { };

        /// <summary>
        /// Gets or sets a value indicating whether TPL should be used. This is mainly employed for debugging purposes. 
        /// </summary>
        /// <value>The flag for the use of TPL.</value>
        public bool UseTPL { get; set; }

        /// <summary>
        /// Gets or sets the single channel processing mode.
        /// </summary>
        /// <value>The single channel processing mode.</value>
        [FunctionProperty(FunctionPropertyCategories.MultiChannel)]
        public ChannelProcessingMode ChannelProcessingMode
        {
            // Reads the value stored for the current MultiChannelParameterIndex, or for the
            // overrule index when that is set.
            get { return (ChannelProcessingMode)this.GetCurrentChannelParameterValue("ChannelProcessingMode"); }
            set
            {
                // Raises PropertyChanged only when the per-channel store reports that the value
                // was set.
                if (this.SetCurrentChannelParameterValue("ChannelProcessingMode", value))
                {
                    this.OnPropertyChanged("ChannelProcessingMode");
                }
            }
        }

        /// <summary>
        /// Gets or sets a boolean indicating the use of tiling.
        /// </summary>
        /// <value>The use tiling value.</value>
        public bool UseTiling
        {
            get { return useTiling; }
            set { useTiling = value; }
        }

        /// <summary>
        /// Gets or sets the size of the internal tiles for un niform processing.
        /// Is ignored when the function accepts tiles with arbitrary size.
        /// </summary>
        /// <value>The size of the tile.</value>
        public int TileSize
        {
            get { return tileSize; }
            set { tileSize = value; }
        }

        /// <summary>
        /// ITileMemoryOptimizer: the number of pixels (voxels) per block for the given accessors: the
        /// <see cref="TileSize"/>, limited so that one block of every input and output, for every thread,
        /// fits into the memory that <see cref="MaxMemoryLoadPercentage"/> allows.
        /// </summary>
        public int GetOptimalBlockSize(ImageAccessor[] inputAccessorArray, ImageAccessor[] outputAccessorArray)
        {
            long bytesPerPixel = 0;
            // Sums the bytes per pixel of every non-null input and output accessor, since one
            // block of each is held per thread.
            foreach (ImageAccessor[] accessors in new[] { inputAccessorArray, outputAccessorArray })
            {
                if (accessors == null)
                    continue;
                foreach (ImageAccessor accessor in accessors)
                {
                    if (accessor != null)
                        bytesPerPixel += PixelHelper.GetBytesPerPixel(accessor.PixelType);
                }
            }

            // With no accessor to measure, the configured TileSize is returned unchanged.
            if (bytesPerPixel == 0)
                return this.TileSize;

            // A percentage of 0 or less counts as 100, and the result is clamped to 1..100 before
            // use.
            double memoryLoad = Math.Max(1d, Math.Min(100d, this.MaxMemoryLoadPercentage > 0 ? this.MaxMemoryLoadPercentage : 100d));
            double allowedMemory = MemoryInfo.CurrentAvailablePhysicalOrVirtualMemory * memoryLoad / 100d;
            // A MaxThreadCount of 0 or less falls back to the processor count, with at least one
            // thread.
            int threads = Math.Max(1, this.MaxThreadCount > 0 ? this.MaxThreadCount : Environment.ProcessorCount);
            double maxPixels = allowedMemory / bytesPerPixel / threads;
            // Example: 8e9 free bytes at 75 percent is 6e9; with 4 bytes per pixel and 16 threads
            // that is 93.75e6 pixels, so a TileSize of 1e6 wins; the result is never below 1.
            return (int)Math.Max(1d, Math.Min(this.TileSize, maxPixels));
        }

        /// <summary>
        /// Gets or sets the maximum number of threads to use.
        /// </summary>
        /// <value>The maximum number of threads in parallel loop operations.</value>
        public int MaxThreadCount
        {
            get { return maxThreadCount; }
            set { maxThreadCount = value; }
        }

        /// <summary>
        /// Gets a flag indicating whether the ImageProcessingFunction supports region of interest processing.
        /// </summary>
        /// <value>The can roi processing.</value>
        public bool CanRoiProcessing
        {
            get { return canRoiProcessing; }
            protected set { canRoiProcessing = value; }
        }

        /// <summary>
        /// Gets or sets the current image region of interest in image pixel coordinates.
        /// </summary>
        /// <value>The current image ROI.</value>
        public SubsetBounds RoiBounds
        {
            // The getter and setter hide the ROI while CanRoiProcessing is false, but members that
            // read the roiBounds field directly see whatever was stored while it was allowed.
            get { return canRoiProcessing ? roiBounds : null; }
            set { roiBounds = canRoiProcessing ? value : null; }
        }

        /// <summary>
        /// Gets or sets how the function handles image values outside of the ROI.
        /// </summary>
        /// <value>The current exterior mode.</value>
        public RoiExterior RoiExterior
        {
            get { return roiExterior; }
            set { roiExterior = value; }
        }

        /// <summary>
        /// Gets the metadata.
        /// </summary>
        /// <value>The metadata.</value>
        public new ImageProcessingFunctionMetadataDictionary Metadata
        {
            // CreateMetadataOverride makes the base metadata this type; the as cast yields null
            // for any other type.
            get { return base.Metadata as ImageProcessingFunctionMetadataDictionary; }
        }

        /// <summary>
        /// Gets or sets the index of the multi channel parameter.
        /// </summary>
        /// <value>The index of the multi channel parameter.</value>
        public int MultiChannelParameterIndex
        {
            get { return multiChannelParameterIndex; }
            set
            {
                // Ignored while ExecuteCore holds lockMultiCannelIndex, and ChannelIndexChanged is
                // raised only when the value actually changes.
                if (multiChannelParameterIndex != value && !lockMultiCannelIndex)
                {
                    multiChannelParameterIndex = value;
                    ChannelIndexChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets or sets wether Fuctionparameters are written back to original Images while
        /// processing (true) or if no modifications are written back to original (false).
        /// </summary>
        /// <value>The value for the reset mode.</value>
        public bool WriteBackModifiedParameters
        {
            get { return writeBackModifiedParameters; }
            set { writeBackModifiedParameters = value; }
        }

        /// <summary>
        /// Gets or sets the overrule multi channel parameter index.
        /// </summary>
        /// <value>The index of the overrule multi channel parameter.</value>
        public int OverruleMultiChannelParameterIndex
        {
            get { return overruleMultiChannelParameterIndex; }
            set
            {
                if (overruleMultiChannelParameterIndex != value && !lockMultiCannelIndex)
                {
                    overruleMultiChannelParameterIndex = value;
                    ChannelIndexChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets the number of channels the multi channel parameters apply to.
        /// </summary>
        public int MultiChannelCount
        {
            // Counts channels of the first input; with no inputs the base
            // GetMultiChannelCount(null) returns 1.
            get { return this.InputImages.Count > 0 ? this.GetMultiChannelCount(this.InputImages[0]) : GetMultiChannelCount(null); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the async mode is disabled.
        /// </summary>
        /// <value><c>true</c> if sync mode is on; otherwise, <c>false</c>.</value>
        public bool CanExecuteSyncOnly
        {
            get { return this.canExecuteSyncOnly; }
            protected set { this.canExecuteSyncOnly = value; }
        }

        /// <summary>
        /// Gets or sets a flag to tell functions that are not tileable that they may not do double buffering
        /// instead of keeping input and output as imagedocuments
        /// </summary>
        public bool WantImageAccessors
        {
            get { return wantImageAccessors; }
            set { wantImageAccessors = value; }
        }

        /// <summary>
        /// Gets some inforamtion if the used functions can take the tilesize argument
        /// </summary>
        public bool AcceptTileSize
        {
            get { return this.acceptTileSize; }
            set { this.acceptTileSize = value; }
        }

        #endregion

        #region Protected properties

        /// <summary>
        /// Gets or sets the total loop count.
        /// </summary>
        /// <value>The total loop count.</value>
        protected int TotalLoopCount
        {
            get { return totalLoopCount; }
            set
            {
                totalLoopCount = value;
                // Setting the total also restarts the loop index, which through that setter clears
                // tile counters and reports 0 progress.
                this.CurrentLoopIndex = 0;
            }
        }

        /// <summary>
        /// Gets or sets the index of the current loop.
        /// </summary>
        /// <value>The index of the current loop.</value>
        protected int CurrentLoopIndex
        {
            get { return currentLoopIndex; }
            set
            {
                // Same lock as SetProgressCore, AdjustStepPercentage and SetTileProgress, so loop
                // and tile counters change together with progress.
                lock (this.GetSyncObject())
                {
                    currentLoopIndex = value;
                    tilesProcessed = 0;
                    lastStepPercentage = 0;
                    // Reports 0 of 100 for the new loop; SetProgressCore then still adds the share
                    // of loops already done.
                    SetProgress(0, 100, null);
                }
            }
        }

        /// <summary>
        /// Gets or sets the input images.
        /// </summary>
        /// <value>The input images.</value>
        protected ObservableCollection<IImage> InputImages
        {
            get { return inputImages; }
            set { inputImages = value; }
        }

        /// <summary>
        /// Gets or sets the output images.
        /// </summary>
        /// <value>The output images.</value>
        protected ObservableCollection<IImage> OutputImages
        {
            get { return outputImages; }
            set { outputImages = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the main loop actually runs on the intersection of the
        /// input and output image or the union of both 
        /// </summary>
        protected bool RunCoreLoopOnIntersectedBounds
        {
            get { return runCoreLoopOnIntersectedBounds; }
            set { runCoreLoopOnIntersectedBounds = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the processing can run inplace (without memory allocation)
        /// . Note that output and input can another in such a way that this is not possible, in this case
        /// the function handles this automatically, but displays a warning.
        /// </summary>
        public bool CanProcessInplace
        {
            get { return this.canProcessInplace; }
            set { this.canProcessInplace = value; }
        }

        /// <summary>
        /// Gets or sets the current image.
        /// </summary>
        /// <value>The current image.</value>
        protected ImageAccessor CurrentImageAccessor
        {
            get { return currentImageAccessor; }
            set { currentImageAccessor = value; }
        }

        /// <summary>
        /// Gets or sets the apply data initialize.
        /// </summary>
        /// <value>The apply data initialize.</value>
        protected object ApplyDataInit { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has input.
        /// </summary>
        /// <value><c>true</c> if this instance has input; otherwise, <c>false</c>.</value>
        protected bool HasInput
        {
            get { return hasInput; }
            set { hasInput = value; }
        }

        /// <summary>
        /// Gets or sets how image subsets are built when accessing image arrays
        /// </summary>
        public ImageSubsetSplitMode ImageAccessorSplitMode
        {
            get { return imageAccessorSplitMode; }
            set { imageAccessorSplitMode = value; }
        }

        /// <summary>
        /// Gets or sets the image 2d tile mode.
        /// </summary>
        /// <value>The tile mode.</value>
        protected Image2dTileMode TileMode
        {
            get { return tileMode; }
            set { tileMode = value; }
        }

        /// <summary>
        /// Gets or sets the image 3d tile mode.
        /// </summary>
        /// <value>The block mode.</value>
        protected Image3dTileMode BlockMode
        {
            get { return blockMode; }
            set { blockMode = value; }
        }

        /// <summary>
        /// Gets or sets the type of iteration.
        /// </summary>
        /// <value>The type of iteration.</value>
        protected ImageDimension ProcessingDimension
        {
            get { return processingDimension; }
            set { this.processingDimension = value; }
        }
        #endregion

        #region Overrides

        protected override void SetProgressCore(double current, double maximum, string message)
        {
            // A maximum of 0 or less is replaced by current, so the ratio becomes 1 and the step
            // reads as 100 percent.
            if (maximum <= 0.0d)
            {
                maximum = current;
            }

            int stepPercentage = (int)((current / maximum) * 100);
            // Clamped to 0..100 before any loop scaling.
            stepPercentage = Math.Max(Math.Min(stepPercentage, 100), 0);
            int numerator, denominator;

            lock (this.GetSyncObject())
            {
                // AdjustStepPercentage takes the same lock again; the lock is reentrant, so
                // calling it while holding the lock is fine.
                stepPercentage = this.AdjustStepPercentage(stepPercentage);

                numerator = 0;
                // Example: current 30 of 60 is 50 percent; with 4 loops at index 1 the numerator
                // is 25 and the step becomes 50 / 4 = 12, so 37 is reported.
                if (this.totalLoopCount > 0)
                {
                    numerator = 100 * this.currentLoopIndex / this.totalLoopCount;
                    stepPercentage /= this.totalLoopCount;
                }
                else
                {
                    numerator = stepPercentage;
                }

                // Clamped so loop share plus step never goes past 100.
                denominator = Math.Min(numerator + stepPercentage, 100);
                this.ProgressPercentage = denominator;
                this.ProgressMessage = message;
            }
        }

        /// <summary>
        /// Handle error is called from Micro.Processing when some exception
        /// occured. 
        /// </summary>
        /// <param name="exception">The exception.</param>
        void IExecute.HandleError(Exception exception)
        {
            // Cancels first, then records the error; ExecuteCore's loop stops once LastError is
            // set.
            this.Cancel();
            this.LastError = exception;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to not intersect the boundary dimensions.
        /// </summary>
        /// <value><c>true</c> if not intersect the boundary dimensions; otherwise, <c>false</c>.</value>
        protected bool DoNotIntersectInputBoundaryDimensions
        {
            get { return doNotIntersectInputBoundaryDimensions; }
            set { this.doNotIntersectInputBoundaryDimensions = value; }
        }

        #region IExecute2D implementation

        /// <summary>
        /// Explicit interface members forward to protected virtual methods, so subclasses override
        /// those and callers outside see only the interface.
        /// </summary>
        void IExecute2d.PreExecute2d(TileContext tileContext)
        {
            this.PreExecute2d(tileContext);
        }

        #endregion

        #region IExecute3D implementation

        void IExecute3d.PreExecute3d(BlockContext blockContext)
        {
            this.PreExecute3d(blockContext);
        }

        #endregion

        #region IExecute implementation

        /// <summary>
        /// Supports the input pixel type.
        /// </summary>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <returns><c>true</c> if the passed pixel type is supported; otherwise, <c>false</c>.</returns>
        bool IExecute.SupportsInputPixelType(PixelType pixelType)
        {
            return this.SupportsInputPixelType(pixelType);
        }

        /// <summary>
        /// Set the progress of the LoopProcessor and tell the shared progress counter
        /// </summary>
        /// <param name="processed"></param>
        /// <param name="total"></param>
        void IExecute.SetTileProgress(int processed, int total)
        {
            this.SetTileProgress(processed, total);
        }

        #endregion

        #region IExecute2d implementation

        /// <summary>
        /// Execute2d implementation
        /// </summary>
        /// <param name="inputs2d"></param>
        /// <param name="outputs2d"></param>
        /// <param name="tileContext"></param>
        void IExecute2d.Execute2d(Image2d[] inputs2d, Image2d[] outputs2d, TileContext tileContext)
        {
            // A pending cancel skips the tile quietly, without raising an error.
            if (this.ExecuteSite != null && this.ExecuteSite.CancellationPending)
            {
                return;
            }

            try
            {
                this.Execute2d(inputs2d, outputs2d, tileContext);
            }
            catch (Exception exception)
            {
                ((IExecute)this).HandleError(exception);
                // The bare throw keeps the stack trace after HandleError has cancelled and
                // recorded the error, so the engine also sees the failure.
                throw;
            }
        }

        #endregion

        #region IExecute3d implementation

        /// <summary>
        /// Execute3d implementation
        /// </summary>
        /// <param name="inputs3d"></param>
        /// <param name="outputs3d"></param>
        /// <param name="blockContext"></param>
        void IExecute3d.Execute3d(Image3d[] inputs3d, Image3d[] outputs3d, BlockContext blockContext)
        {
            // Same pattern as the 2d version: skip on cancel, record and rethrow on error.
            if (this.ExecuteSite != null && this.ExecuteSite.CancellationPending)
            {
                return;
            }

            try
            {
                this.Execute3d(inputs3d, outputs3d, blockContext);
            }
            catch (Exception exception)
            {
                ((IExecute)this).HandleError(exception);
                throw;
            }
        }

        /// <summary>
        /// Execute2d implementation.
        /// </summary>
        /// <param name="inputs2d">Input images.</param>
        /// <param name="outputs2d">Output images.</param>
        /// <param name="tileContext">Tile context.</param>
        void IExecute2d.Execute2d(ImageAccessor[] inputs2d, ImageAccessor[] outputs2d, TileContext tileContext)
        {
            // Overload for accessor tiles; cancel and error handling match the Image2d overload.
            if (this.ExecuteSite != null && this.ExecuteSite.CancellationPending)
            {
                return;
            }

            try
            {
                this.Execute2d(inputs2d, outputs2d, tileContext);
            }
            catch (Exception exception)
            {
                ((IExecute)this).HandleError(exception);
                throw;
            }
        }
        #endregion
        #endregion
        #region Public methods
        /// <summary>
        /// Determines whether the specified pixel type is supported for processing.
        /// </summary>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <returns>
        /// <c>true</c> if the specified pixel type is supported; otherwise, <c>false</c>.
        /// </returns>
        public virtual bool SupportsInputPixelType(PixelType pixelType)
        {
            // False by default; subclasses return true for the pixel types they handle.
            return false;
        }

        /// <summary>
        /// Gets the channel parameter value.
        /// </summary>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <param name="channelIndex">Index of the channel.</param>
        /// <returns>The value of the specified parameter for the specified channel.</returns>
        public virtual object GetChannelParameterValue(string parameterName, int channelIndex)
        {
            // A set overrule index redirects every channel read to that channel, whatever index
            // the caller passed.
            if (this.overruleMultiChannelParameterIndex >= 0)
            {
                channelIndex = this.overruleMultiChannelParameterIndex;
            }

            return MultiChannelHelpers.GetMultiChannelValue(channelIndex, this.Metadata, parameterName);
        }

        /// <summary>
        /// Sets the channel parameter value.
        /// </summary>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <param name="value">The value to set.</param>
        /// <param name="channelIndex">Index of the channel.</param>
        /// <returns>Indicates whether the value was set.</returns>
        public virtual bool SetChannelParameterValue(string parameterName, object value, int channelIndex)
        {
            // The same overrule applies to writes, so all channels being set land in the overruled
            // one.
            if (this.overruleMultiChannelParameterIndex >= 0)
            {
                channelIndex = this.overruleMultiChannelParameterIndex;
            }

            return MultiChannelHelpers.SetMultiChannelValue(value, channelIndex, this.Metadata, parameterName);
        }

        /// <summary>
        /// Gets the modified images.
        /// </summary>
        /// <returns></returns>
        public virtual IEnumerable<IImage> GetModifiedImages()
        {
            // Outputs with null entries removed; subclasses may report other modified images.
            return this.GetOutputImages().WhereNotNull();
        }

        #endregion
        #region Internal methods

        internal SharedContext CreateAndInitializeSharedContext(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            // The factory matching ProcessingDimension builds the context and returns null when
            // there is nothing to tile.
            SharedContext sharedContext = SharedContextFactory.GetContext(inputImageAccessorArray, outputImageAccessorArray);

            if (sharedContext != null)
            {
                sharedContext.ApplyDataInit = this.ApplyDataInit;
                // The static DisableConcurrency switch forces one thread for every function in the
                // process.
                if (ImageProcessingFunction.DisableConcurrency)
                {
                    sharedContext.MaxThreadCount = 1;
                }
            }

            return sharedContext;
        }

        /// <summary>
        /// Narrows bounds by the ROI in every dimension except X, Y and the processing dimension,
        /// which keep the input's values; XY clipping happens later in the tiling reference.
        /// </summary>
        internal SubsetBounds GetIntersectingRoiBounds(SubsetBounds bounds)
        {
            // Without a ROI this returns null, not the input bounds.
            if (roiBounds == null) return null;

            SubsetBounds roi = bounds.Clone();
            roi.Intersect(roiBounds);
            // Example: an ROI covering only channel 1 narrows C to that channel, while X and Y
            // keep the input's full extent because they are copied back here.
            roi.StartX = bounds.StartX;
            roi.StartY = bounds.StartY;
            roi.SizeX = bounds.SizeX;
            roi.SizeY = bounds.SizeY;
            ImageDimension processingDimension = this.processingDimension;
            if (processingDimension != ImageDimension.None)
            {
                // The processing dimension also keeps its full range, so the 3d split still runs
                // along the whole axis.
                roi.SetStart(processingDimension, bounds.GetStart(processingDimension));
                roi.SetSize(processingDimension, bounds.GetSize(processingDimension));
            }
            return roi;
        }

        #endregion

        #region FunctionBase overrides
        /// <summary>
        /// Called before functionality transfer.
        /// </summary>
        protected override void PreExecuteOverride()
        {
            //Reset
            this.ResetInternalState();

            //Check input and output data
            if (!this.DisableDataChecks)
            {
                // Checks run before outputs are touched, so a bad input or parameter throws
                // without changing any image.
                this.ClassDataChecks.CheckData(this);
            }

            // Events are frozen before output initialization, so async runs do not raise change
            // events from a worker thread midway.
            this.BeginAccessToImages();

            //The base class has its own PreExecuteOverride method, calling
            //it is optional, but it is good practice as some functionality
            //needed for the correct functionality of Micro.Processing may 
            //be implemented in that method
            base.PreExecuteOverride();

            // Image kinds are tried in order: accessors, sub blocks, sub block collections,
            // documents; the first kind found among inputs or outputs decides which
            // InitializeOutputs runs.
            ImageAccessor[] inputsAsImageAccessor = GetDataAsImageAccessorArray(this.inputImages);
            ImageAccessor[] outputsAsImageAccessor = GetDataAsImageAccessorArray(this.outputImages);

            if (inputsAsImageAccessor != null || outputsAsImageAccessor != null)
            {
                this.InitializeOutputs(inputsAsImageAccessor, outputsAsImageAccessor);
            }
            else
            {
                ImageSubBlock[] inputsAsImageSubBlock = GetDataAsImageSubBlockArray(this.inputImages);
                ImageSubBlock[] outputsAsImageSubBlock = GetDataAsImageSubBlockArray(this.outputImages);

                if (inputsAsImageSubBlock != null || outputsAsImageSubBlock != null)
                {
                    this.InitializeOutputs(inputsAsImageSubBlock, outputsAsImageSubBlock);
                }
                else
                {
                    // Collections are used only when every entry is a collection; otherwise both
                    // arrays are null and documents are tried.
                    ImageSubBlockCollection[] inputsAsImageSubBlockCollection = GetDataAsImageSubBlockCollectionArray(this.inputImages);
                    ImageSubBlockCollection[] outputsAsImageSubBlockCollection = GetDataAsImageSubBlockCollectionArray(this.outputImages);

                    if (inputsAsImageSubBlockCollection != null || outputsAsImageSubBlockCollection != null)
                    {
                        this.InitializeOutputs(inputsAsImageSubBlockCollection, outputsAsImageSubBlockCollection);
                    }
                    else
                    {
                        // Every non-document entry, including null, becomes a new empty document
                        // here, which InitializeOutputs later stores back into outputImages.
                        ImageDocument[] inputsAsImageDocument = GetDataAsNameSpaceImageArray(this.inputImages);
                        ImageDocument[] outputsAsImageDocument = GetDataAsNameSpaceImageArray(this.outputImages);

                        if (inputsAsImageDocument != null || outputsAsImageDocument != null)
                        {
                            // Without input, document outputs are not initialized here.
                            if (this.hasInput)
                            {
                                this.InitializeOutputs(inputsAsImageDocument, outputsAsImageDocument);
                            }
                        }
                    }
                }
            }

            // Without input, the loop count in ExecuteCore comes from the outputs alone.
            if (this.hasInput)
            {
                this.inputImageAccessorCollections = this.GetInputSubsetImageAccessors();
            }
            else
            {
                this.inputImageAccessorCollections = null;
            }

            // Runs after InitializeOutputs, so temporary in-place outputs created there are split
            // instead of the real outputs.
            this.outputImageAccessorCollections = this.GetOutputSubsetImageAccessors();
        }
        #endregion

        #region Protected properties

        /// <summary>
        /// The data checks of this function class.
        /// </summary>
        protected DataCheck ClassDataChecks
        {
            // One DataCheck per concrete function type, created on first use and cached.
            get { return DataCheck.GetClassChecks(this); }
        }

        #endregion
        #region FunctionBase overrides
        /// <summary>
        /// Executes a tileable image processing function.
        /// </summary>
        internal sealed override void InternalExecuteCore()
        {
            // Raised at the start of every run, before the call counter is incremented.
            if (this.InitializationCompleted != null)
            {
                this.InitializationCompleted(this, EventArgs.Empty);
            }

            if (numFunctionCallsCounter != null)
            {
                numFunctionCallsCounter.Increment();
            }

            IGetJobHandles jobHandles = this;
            WaitHandle cancelHandle = jobHandles.GetCancelHandle();
            WaitHandle unpausedHandle = jobHandles.GetIsUnpausedHandle();
            // CheckCancel waits on these two handles, so a paused run blocks until it is resumed
            // or cancelled.
            this.paused = new WaitHandle[] { cancelHandle, unpausedHandle };
            // Repeats while not cancelled and MustRepeatExecuteCoreOverride asks for another pass;
            // the base asks for none.
            do
            {
                this.PreExecuteCoreOverride();
                this.ExecuteCore();
                this.PostExecuteCoreOverride();
            } while (!this.CancellationPending && this.MustRepeatExecuteCoreOverride());

            // Cleared so CheckCancel outside a run does not wait on handles of a finished run.
            this.paused = null;

            if (functionCallTicksCounter != null)
            {
                // Elapsed is read after the loop, so the ticks cover all passes.
                functionCallTicksCounter.IncrementBy(this.Elapsed.Ticks);
            }
        }

        internal sealed override FunctionMetadataDictionary CreateMetadataOverride()
        {
            // This type lets the Metadata property cast succeed and supports per-channel values.
            return new ImageProcessingFunctionMetadataDictionary(this);
        }

        protected virtual bool MustRepeatExecuteCoreOverride()
        {
            // Override to run ExecuteCore again with the same prepared collections.
            return false;
        }

        protected virtual void PreExecuteCoreOverride()
        {
        }

        protected virtual void PostExecuteCoreOverride()
        {
        }

        protected override void ExecuteCore()
        {
            // With intersected bounds the loop count is the smallest collection count, otherwise
            // the largest; outputs then join in the same way.
            int loopCount = 0;
            if (this.hasInput && this.inputImageAccessorCollections != null)
            {
                loopCount = this.runCoreLoopOnIntersectedBounds ? GetMinImageAccessorCount(this.inputImageAccessorCollections) : GetMaxImageAccessorCount(this.inputImageAccessorCollections);
            }
            else
            {
                loopCount = this.runCoreLoopOnIntersectedBounds ? GetMinImageAccessorCount(this.outputImageAccessorCollections) : GetMaxImageAccessorCount(this.outputImageAccessorCollections);
            }

            if (this.outputImageAccessorCollections != null)
            {
                // Example: inputs with 3 and 5 subsets and an output with 4 give 3 loops when
                // intersected and 5 otherwise.
                loopCount = this.runCoreLoopOnIntersectedBounds ? Math.Min(loopCount, GetMinImageAccessorCount(this.outputImageAccessorCollections)) : Math.Max(loopCount, GetMaxImageAccessorCount(this.outputImageAccessorCollections));
            }

            // No subset on any side means there is nothing to process, which throws instead of
            // finishing silently.
            if (loopCount == 0)
            {
                throw new ArgumentException("No Images present");
            }

            int inputImageCount = this.inputImageAccessorCollections != null ? this.inputImageAccessorCollections.Length : 0;
            int outputImageCount = this.outputImageAccessorCollections != null ? this.outputImageAccessorCollections.Length : 0;

            // Setting the total resets the loop index and progress before the first loop.
            this.TotalLoopCount = loopCount;
            // LoadFromXmlCore refuses to load parameters while this is set.
            this.isCoreRunning = true;
            try
            {
                for (int loopIndex = 0; loopIndex < loopCount; loopIndex++)
                {
                    // Checked before each loop, so a cancel stops at the next subset boundary.
                    if (this.ExecuteSite.CancellationPending) break;

                    this.CurrentLoopIndex = loopIndex;
                    // New arrays each loop; a side with no images passes null instead of an empty
                    // array.
                    ImageAccessor[] inputImageAccessorArray = inputImageCount > 0 ? new ImageAccessor[inputImageCount] : null;
                    ImageAccessor[] outputImageAccessorArray = outputImageCount > 0 ? new ImageAccessor[outputImageCount] : null;

                    for (int imageIndex = 0; imageIndex < inputImageCount; imageIndex++)
                    {
                        if (this.inputImageAccessorCollections[imageIndex] != null)
                        {
                            // An input with fewer subsets than loops repeats its last subset; with
                            // 3 subsets over 5 loops it uses 0, 1, 2, 2, 2.
                            if (loopIndex >= this.inputImageAccessorCollections[imageIndex].Count)
                            {
                                int collectionIndex = this.inputImageAccessorCollections[imageIndex].Count - 1;
                                inputImageAccessorArray[imageIndex] = this.inputImageAccessorCollections[imageIndex][collectionIndex];
                            }
                            else
                            {
                                inputImageAccessorArray[imageIndex] = this.inputImageAccessorCollections[imageIndex][loopIndex];
                            }
                        }
                    }
                    for (int imageIndex = 0; imageIndex < outputImageCount; imageIndex++)
                    {
                        if (this.outputImageAccessorCollections[imageIndex] != null)
                        {
                            // Outputs get an accessor only while the loop index is inside their
                            // collection; after that their slot stays null.
                            if (loopIndex < this.outputImageAccessorCollections[imageIndex].Count)
                            {
                                if (loopIndex >= this.outputImageAccessorCollections[imageIndex].Count)
                                {
                                    int collectionIndex = this.outputImageAccessorCollections[imageIndex].Count - 1;
                                    inputImageAccessorArray[imageIndex] = this.outputImageAccessorCollections[imageIndex][collectionIndex];
                                }
                                else
                                {
                                    outputImageAccessorArray[imageIndex] = this.outputImageAccessorCollections[imageIndex][loopIndex];
                                }
                            }
                        }
                    }

                    // The first input slot marks the current subset, or the first output slot when
                    // there are no inputs.
                    this.currentImageAccessor = inputImageCount > 0 ? inputImageAccessorArray[0] : outputImageAccessorArray[0];
                    // Per-channel functions pin the parameter index to this subset's first
                    // channel, capped at the last channel; StartC 3 with 2 channels gives index 1.
                    if (this.HasMultiChannelPropertiesOverride())
                    {
                        // The lock makes the index setters ignore outside changes while this
                        // subset is processed with its channel's parameters.
                        this.lockMultiCannelIndex = true;
                        this.multiChannelParameterIndex = Math.Min(this.CurrentImageAccessor.Bounds.StartC, this.MultiChannelCount - 1);
                        int index = this.multiChannelParameterIndex;
                        if (this.overruleMultiChannelParameterIndex >= 0)
                        {
                            index = this.overruleMultiChannelParameterIndex;
                        }
                        //With all effect for performance changing settings happen only when changed
                        if (this.AreAnySubsetParametersModified(index))
                        {
                            this.ExecuteImageAccessorArray(inputImageAccessorArray, outputImageAccessorArray);
                        }
                        // Fields are set directly, bypassing the setters, so no
                        // ChannelIndexChanged event fires for this temporary index.
                        this.multiChannelParameterIndex = -1;
                        this.lockMultiCannelIndex = false;
                    }
                    else
                    {
                        this.ExecuteImageAccessorArray(inputImageAccessorArray, outputImageAccessorArray);
                    }

                    // An error recorded through HandleError stops the remaining loops.
                    if (this.LastError != null)
                    {
                        break;
                    }
                    this.CurrentImageAccessor = null;
                }
            }
            finally
            {
                // Cleared even on an exception, so parameters can be loaded again afterwards.
                this.isCoreRunning = false;
            }
        }

        protected override void PostExecuteOverride()
        {
            // Unfreezes before outputs are copied and updated, so those changes raise events.
            this.EndAccessToImages();
            // A lazy query over OutputImages; each foreach below evaluates it again.
            IEnumerable<ImageDocument> imageDocuments = this.OutputImages.OfType<ImageDocument>();
            foreach (ImageDocument outputImageDocument in imageDocuments)
            {
                // Each output document's display setting goes to the hook; the base does nothing.
                this.ChangeDisplaySetting(outputImageDocument.Metadata.DisplaySetting);
            }

            // Temporary in-place results are copied into the real outputs before base
            // post-processing and channel removal see them.
            this.CopyInplaceOutputsToInputsAndDiscardInplaceOutputs();
            base.PostExecuteOverride();

            // Skipped channels are removed after copying, so the copied data is trimmed too.
            this.RemoveSkippedChannelsFromOutputDocuments();
            foreach (ImageDocument imageDocument in imageDocuments)
            {
                // Bounds and thumbnails are refreshed after sub blocks were removed or renumbered.
                imageDocument.RecalculateBounds();
                imageDocument.InvalidateThumbnail();
            }

            // Also run at the start of PreExecuteOverride; here it drops per-run collections and
            // the factory after completion.
            this.ResetInternalState();
        }

        #endregion       
        #region Protected methods

        /// <summary>
        /// Step percentages are somewhat destructive and do not reflect the function progress perfectly. Therefore they are limited to a minimum of the former step. This method must be called from within the locked state only.
        /// </summary>
        /// <param name="stepPercentage"></param>
        /// <returns>Adjusted step percentage.</returns>
        protected int AdjustStepPercentage(int stepPercentage)
        {
            // Reentrant lock: SetProgressCore calls this while already holding the same object.
            lock (this.GetSyncObject())
            {
                if (this.TotalLoopCount >= 10)
                {
                    // with 10 or more loops the progress is reported by the loop index only
                    return 0;
                }

                // Example: 2 of 4 tiles done and 50 percent within the current tile gives (200 +
                // 50) / 4 = 62.
                if (this.useTiling && this.tilesTotal > 1 && this.tilesProcessed < this.tilesTotal)
                {
                    // scale percentages between tiles
                    stepPercentage = ((this.tilesProcessed * 100) + stepPercentage) / this.tilesTotal;
                }

                // Progress never goes back below the last reported step, even if a tile reports a
                // lower value.
                if (stepPercentage < this.lastStepPercentage)
                {
                    stepPercentage = this.lastStepPercentage;
                }

                this.lastStepPercentage = stepPercentage;
            }

            // Values over 100 are stored as the floor but returned as 100.
            if (stepPercentage > 100)
            {
                return 100;
            }

            return stepPercentage;
        }

        /// <summary>
        /// Change display setting of the processed output document
        /// </summary>
        /// <param name="displaySetting"></param>
        protected virtual void ChangeDisplaySetting(DisplaySetting displaySetting)
        {
        }

        /// <summary>
        /// Gets the input subset image accessors.
        /// </summary>
        /// <returns>An array of image accessors.</returns>
        protected virtual ImageAccessorCollection[] GetInputSubsetImageAccessors()
        {
            // Uses the instance split mode; the overload lets subclasses split differently.
            return GetInputSubsetImageAccessors(this.imageAccessorSplitMode);
        }

        /// <summary>
        /// Gets the input subset image accessors.
        /// </summary>
        /// <param name="splitMode">The split mode to use.</param>
        /// <returns>An array of image accessors.</returns>
        protected virtual ImageAccessorCollection[] GetInputSubsetImageAccessors(ImageSubsetSplitMode splitMode)
        {
            // One accessor per input slot with null slots kept in place; null when there are no
            // inputs or all are null.
            var inputImageAccessorArray = GetDataAsImageAccessors(this.InputImages);
            if (inputImageAccessorArray == null)
            {
                return null;
            }

            int length = inputImageAccessorArray.Length;
            ImageAccessorCollection[] inputImageAccessorCollection = new ImageAccessorCollection[length];

            for (int index = 0; index < length; index++)
            {
                if (inputImageAccessorArray[index] != null)
                {
                    // Without a ROI the bounds become null here and are passed on as null.
                    SubsetBounds bounds = GetIntersectingInputBounds(inputImageAccessorArray[index].Bounds);
                    // This flag replaces the ROI-narrowed bounds with the accessor's full bounds.
                    if (doNotIntersectInputBoundaryDimensions)
                    {
                        bounds = inputImageAccessorArray[index].Bounds;
                    }

                    // A set processing dimension splits into 3d subsets along that axis; otherwise
                    // into 2d planes.
                    if (this.ProcessingDimension != ImageDimension.None)
                    {
                        if (splitMode == ImageSubsetSplitMode.BySubBlocks)
                        {
                            inputImageAccessorCollection[index] = inputImageAccessorArray[index].Split3dBySubBlocks(this.ProcessingDimension, bounds);
                        }
                        else
                        {
                            inputImageAccessorCollection[index] = inputImageAccessorArray[index].Split3d(this.ProcessingDimension, bounds);
                        }
                    }
                    else if (splitMode == ImageSubsetSplitMode.BySubBlocks)
                    {
                        inputImageAccessorCollection[index] = inputImageAccessorArray[index].Split2dBySubBlocks(bounds);
                    }
                    else
                    {
                        inputImageAccessorCollection[index] = inputImageAccessorArray[index].Split2d(bounds);
                    }
                }
            }

            return inputImageAccessorCollection;
        }

        /// <summary>
        /// Gets the output subset image accessors.
        /// </summary>
        /// <returns></returns>
        protected virtual ImageAccessorCollection[] GetOutputSubsetImageAccessors()
        {
            return this.GetOutputSubsetImageAccessors(this.imageAccessorSplitMode);
        }

        /// <summary>
        /// Gets the output subset image accessors.
        /// </summary>
        /// <param name="splitMode">The split mode to use.</param>
        /// <returns></returns>
        protected virtual ImageAccessorCollection[] GetOutputSubsetImageAccessors(ImageSubsetSplitMode splitMode)
        {
            // While temporary in-place outputs exist they are split instead of the real outputs.
            var outputImageAccessorArray = (this.inplaceOutputs != null) ? GetDataAsImageAccessors(this.inplaceOutputs) : GetDataAsImageAccessors(this.OutputImages);

            if (outputImageAccessorArray == null)
            {
                return null;
            }

            int length = outputImageAccessorArray.Length;
            if (this.inplaceOutputs != null)
            {
                // Slots without a temporary output fall back to the real output at that index.
                for (int index = 0; index < length; index++)
                {
                    if (outputImageAccessorArray[index] == null)
                    {
                        outputImageAccessorArray[index] = GetObjectAsImageAccessor(this.outputImages[index]);
                    }
                }
            }

            ImageAccessorCollection[] outputImageAccessorCollection = new ImageAccessorCollection[length];
            // The first input's contained dimensions guide the output split, so output subsets
            // line up with input subsets loop by loop.
            ImageAccessor[] referenceImageArray = GetDataAsImageAccessors(this.InputImages);
            ImageAccessor referenceImage = referenceImageArray != null ? referenceImageArray[0] : null;
            for (int index = 0; index < length; index++)
            {
                if (outputImageAccessorArray[index] != null)
                {
                    SubsetBounds bounds = GetIntersectingOutputBounds(outputImageAccessorArray[index].Bounds);
                    if (this.ProcessingDimension != ImageDimension.None)
                    {
                        if (referenceImage != null)
                        {
                            if (splitMode == ImageSubsetSplitMode.BySubBlocks)
                            {
                                // Sub block splitting with a reference passes the extra arguments
                                // shown; without a reference the plain split is used.
                                outputImageAccessorCollection[index] = outputImageAccessorArray[index].Split3dBySubBlocks(this.ProcessingDimension, bounds, 1, 0.01);
                            }
                            else
                            {
                                outputImageAccessorCollection[index] = outputImageAccessorArray[index].Split3d(this.ProcessingDimension, bounds, referenceImage.Bounds.GetContainedDimensions(false), false);
                            }
                        }
                        else
                        {
                            outputImageAccessorCollection[index] = outputImageAccessorArray[index].Split3d(this.ProcessingDimension, bounds);
                        }
                    }
                    else
                    {
                        if (referenceImage != null)
                        {
                            if (splitMode == ImageSubsetSplitMode.BySubBlocks)
                            {
                                outputImageAccessorCollection[index] = outputImageAccessorArray[index].Split2dBySubBlocks(bounds, 1, 0.01);
                            }
                            else
                            {
                                // Without sub block mode the output is split in the dimensions the
                                // first input contains.
                                outputImageAccessorCollection[index] = outputImageAccessorArray[index].Split2d(bounds, referenceImage.Bounds.GetContainedDimensions(false));
                            }
                        }
                        else
                        {
                            // With no input accessor to compare against, the output is split only
                            // by its own bounds.
                            outputImageAccessorCollection[index] = outputImageAccessorArray[index].Split2d(bounds);
                        }
                    }
                }
            }

            return outputImageAccessorCollection;
        }

        /// <summary>
        /// Gets the intersected ROI bounds of a specified input bounds.
        /// </summary>
        /// <param name="bounds">Input bounds.</param>
        /// <returns>The intersected bounds.</returns>
        protected virtual SubsetBounds GetIntersectingInputBounds(SubsetBounds bounds)
        {
            // Hook for subclasses whose input region differs from the ROI; the base narrows by the
            // ROI.
            return GetIntersectingRoiBounds(bounds);
        }

        /// <summary>
        /// Gets the intersected ROI bounds of a specified output bounds.
        /// </summary>
        /// <param name="bounds">Output bounds.</param>
        /// <returns>The intersected bounds.</returns>
        protected virtual SubsetBounds GetIntersectingOutputBounds(SubsetBounds bounds)
        {
            // Hook for the output side; the base applies the same ROI narrowing as for inputs.
            return GetIntersectingRoiBounds(bounds);
        }

        /// <summary>
        /// True only during ExecuteCore's per-channel section, and makes both index setters ignore
        /// changes.
        /// </summary>
        private bool lockMultiCannelIndex;
        /// <summary>
        /// Separate from IsRunning; covers the ExecuteCore loop and guards LoadFromXmlCore.
        /// </summary>
        private bool isCoreRunning;
        /// <summary>
        /// Determines whether the processing function contains multi channel properties.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the processing function contains multi channel properties; otherwise, <c>false</c>.
        /// </returns>
        public virtual bool HasMultiChannelPropertiesOverride()
        {
            return false;
        }

        /// <summary>
        /// Gets the current channel parameter value.
        /// </summary>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <returns>The current value of the specified parameter.</returns>
        protected object GetCurrentChannelParameterValue(string parameterName)
        {
            // Uses the property, so the overrule index still applies in GetChannelParameterValue.
            return this.GetChannelParameterValue(parameterName, this.MultiChannelParameterIndex);
        }

        /// <summary>
        /// Sets the current channel parameter value.
        /// </summary>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <param name="value">The value to set.</param>
        /// <returns>Indicates whether the value was set.</returns>
        protected bool SetCurrentChannelParameterValue(string parameterName, object value)
        {
            return this.SetChannelParameterValue(parameterName, value, this.MultiChannelParameterIndex);
        }

        /// <summary>
        /// Gets the multi channel count.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <returns>The multi channel count.</returns>
        protected virtual int GetMultiChannelCount(IImage image)
        {
            // Null counts as one channel, so single-value parameters still get one slot.
            if (image == null)
            {
                return 1;
            }

            var wrapper = image as ImageDocumentWrapper;
            // For a wrapper the wrapped document's bounds count, so all its channels are included,
            // not just the wrapper's range.
            var documentBounds = wrapper == null || wrapper.WrappedDocument == null ? null : wrapper.WrappedDocument.Bounds;

            SubsetBounds subsetBounds = documentBounds ?? image.Bounds;
            // Missing bounds also count as one channel.
            return subsetBounds == null ? 1 : subsetBounds.SizeC;
        }

        /// <summary>
        /// Initializes the multi channel parameters.
        /// </summary>
        /// <param name="newInputImages">The new input images.</param>
        protected virtual void InitializeMultiChannelParameters(ObservableCollection<IImage> newInputImages)
        {
            // Nothing to resize without an input; existing per-channel values stay as they are.
            if (newInputImages == null || newInputImages.Count == 0)
            {
                return;
            }

            int channelCount = this.GetMultiChannelCount(newInputImages[0]);
            foreach (FunctionPropertyMetadata value in this.Metadata.Values)
            {
                var metaData = value as ImageProcessingFunctionPropertyMetadata;
                // Only parameters whose value count differs from the channel count are rebuilt.
                if (metaData != null && metaData.MultiChannelValues.Count != channelCount)
                {
                    int count = 0;
                    object[] newMultiChannelValues = new object[channelCount];
                    // Keeps existing values up to the smaller count; 2 values for 4 channels keep
                    // 0 and 1, and 4 values for 2 channels keep the first two.
                    while (count < Math.Min(channelCount, metaData.MultiChannelValues.Count))
                    {
                        newMultiChannelValues[count] = metaData.MultiChannelValues[count];
                        count++;
                    }

                    object defaultValue = metaData.DefaultValue;
                    // Without a default value, the value metadata object itself fills the new
                    // slots.
                    if (defaultValue == null && metaData.ValueMetadata != null)
                    {
                        defaultValue = metaData.ValueMetadata;
                    }

                    while (count < channelCount)
                    {
                        newMultiChannelValues[count] = defaultValue;
                        count++;
                    }

                    // Cleared and refilled with keys 0..count-1 so the store holds exactly one
                    // entry per channel.
                    metaData.MultiChannelValues.Clear();
                    for (count = 0; count < channelCount; count++)
                    {
                        metaData.MultiChannelValues.Add(count, newMultiChannelValues[count]);
                    }
                    // One PropertyChanged per resized parameter so bound views reload it.
                    this.OnPropertyChanged(metaData.Name);
                }
            }
        }

        /// <summary>
        /// Executes the image accessor array.
        /// </summary>
        /// <param name="inputImageAccessorArray">The input image accessor array.</param>
        /// <param name="outputImageAccessorArray">The output image accessor array.</param>
        protected virtual void ExecuteImageAccessorArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            // Copy and skip modes end here, before any tiling work.
            if (this.HandleSkipAndCopyChannel(inputImageAccessorArray, outputImageAccessorArray))
            {
                return;
            }

            // The first non-null input, or else output, decides 2d or 3d by its dimensionality.
            ImageAccessor validBounds = FindValidImageAccessor(inputImageAccessorArray, outputImageAccessorArray);

            // More than two dimensions goes to block processing, exactly two to tile processing;
            // anything else does nothing.
            if (validBounds.Bounds.Dimensionality > 2)
            {
                this.ExecuteImageAccessor3dArray(inputImageAccessorArray, outputImageAccessorArray);
            }
            else if (validBounds.Bounds.Dimensionality == 2)
            {
                this.ExecuteImageAccessor2dArray(inputImageAccessorArray, outputImageAccessorArray);
            }
        }

        /// <summary>
        /// Handles <see cref="ChannelProcessingMode.CopyChannel"/> and <see cref="ChannelProcessingMode.SkipChannel"/>.
        /// </summary>
        /// <param name="inputImageAccessorArray">The input image accessor array.</param>
        /// <param name="outputImageAccessorArray">The output image accessor array.</param>
        /// <returns><c>true</c> if either <see cref="ChannelProcessingMode.CopyChannel"/> or <see cref="ChannelProcessingMode.SkipChannel"/> is set, otherwise <c>false</c>.</returns>
        protected bool HandleSkipAndCopyChannel(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            // Copy mode copies the first input into the first output through a CopyImageFlat sub
            // function and leaves other slots alone.
            if (this.ChannelProcessingMode == ChannelProcessingMode.CopyChannel)
            {
                CopyImageFlat copy = new CopyImageFlat();
                copy.Input = inputImageAccessorArray[0];
                copy.Output = outputImageAccessorArray[0];
                this.RunSubFunction(copy);
                return true;
            }

            // Skip mode writes nothing; RemoveSkippedChannelsFromOutputDocuments later drops such
            // channels from the outputs.
            if (this.ChannelProcessingMode == ChannelProcessingMode.SkipChannel)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Method provided to enable derived classes to easily add aditional functionality to the behaviour at the end of
        /// InitializeOutputImageDocumentOverride without the need to call
        /// base.InitializeOutputImageDocumentOverride first. To override this method to change the base behaviour of create
        /// output image documents according to input image
        /// documents it is recommended to override the overloaded method
        /// InitializeOutputImage(object referenceImage, object outputImage) instead.
        /// </summary>
        /// <param name="referenceImageDocument">The reference image document.</param>
        /// <param name="outputImageDocument">The output image document.</param>
        protected virtual void InitializeOutputImageDocumentOverride(ImageDocument referenceImageDocument, ImageDocument outputImageDocument)
        {
            if (referenceImageDocument != null)
            {
                // Pyramid sub blocks are dropped first; they would not match the data written by
                // this run.
                outputImageDocument.RemovePyramidSubblocks(true, true);


                var referenceAsWrapper = referenceImageDocument as ImageDocumentWrapper;
                // Skipped when the output is the reference itself or the document the reference
                // wraps, so in-place runs keep their data.
                if (outputImageDocument != referenceImageDocument && (referenceAsWrapper == null || outputImageDocument != referenceAsWrapper.WrappedDocument))
                {
                    // Prepares skipChannels before initializing, based on the reference's wrapper
                    // if it has one.
                    this.SkipChannelsOutsideWrappedRegion(referenceAsWrapper, outputImageDocument);
                    ImageInitializeModes mode = ImageInitializeModes.Metadata | ImageInitializeModes.MetadataNodes;
                    // With a ROI and exterior None the output takes the reference bounds narrowed
                    // by the ROI and keeps its existing data.
                    if (this.roiBounds != null && this.roiExterior == RoiExterior.None)
                    {
                        SubsetBounds bounds = referenceImageDocument.Bounds.Clone();
                        bounds.Intersect(this.roiBounds);
                        outputImageDocument.Initialize(referenceImageDocument.PixelType, bounds);
                        mode |= ImageInitializeModes.KeepExistingData;
                    }
                    else if (referenceImageDocument.PixelType == outputImageDocument.PixelType && outputImageDocument.Bounds.Dimensionality >= 2 && referenceImageDocument.Bounds.Dimensionality >= 2 && outputImageDocument.Bounds.Matches(referenceImageDocument.Bounds, SubsetComparisonMode.ExcludeInvalidDimensions))
                    {
                        mode |= ImageInitializeModes.KeepExistingData;
                    }
                    else
                    {
                        mode |= ImageInitializeModes.SubBlocks;
                    }

                    outputImageDocument.InitializeFrom(referenceImageDocument, mode);
                }
            }
        }

        /// <summary>
        /// Skips the channels outside wrapped region.
        /// </summary>
        /// <param name="wrapper">The image wrapper.</param>
        /// <param name="outputImage">The image to modify.</param>
        protected void SkipChannelsOutsideWrappedRegion(ImageDocumentWrapper wrapper, object outputImage)
        {
            if (wrapper != null && outputImage != wrapper.WrappedDocument && outputImage != wrapper)
            {
                SubsetBounds documentBounds = wrapper.WrappedDocument.Bounds;
                // One past the document's last channel; with StartC 0 and SizeC 4 it is 4, so the
                // flags cover at least 4 channels.
                int nextChannelIndex = documentBounds.StartC + documentBounds.SizeC;
                this.skipChannels = new bool[Math.Max(this.MultiChannelCount, nextChannelIndex)];

                // The off-and-on toggle works through the UseDirtyHandling setter, which drops the
                // last successful parameter set when set to false.
                if (this.UseDirtyHandling)
                {
                    // once we know the number of channels we can properly set the
                    // dirty state by forcing an update
                    // to recheck the size every time when we add new images
                    this.UseDirtyHandling = false;
                    this.UseDirtyHandling = true;
                }
                ImageDimensionRange allowedChannels = wrapper.Bounds.GetRange(ImageDimension.C);
                ImageDocument doc = wrapper.WrappedDocument;
                // Channels outside the wrapper's C range are flagged; a wrapper showing channels
                // 1..2 of a 4-channel document flags 0 and 3.
                for (int index = doc.Bounds.StartC; index < this.skipChannels.Length; index++)
                {
                    if (!allowedChannels.Contains(index))
                    {
                        this.skipChannels[index] = true;
                    }
                }
            }
            else
            {
                // Without a wrapper every channel is processed and the flags are all false.
                this.skipChannels = new bool[MultiChannelCount];
            }
        }

        /// <summary>
        /// Initializes the output image overrides.
        /// </summary>
        /// <param name="referenceImage">The reference image.</param>
        /// <param name="outputImage">The output image.</param>
        protected virtual void InitializeOutputImageOverride(object referenceImage, object outputImage)
        {
            ImageDocument referenceImageDocument = referenceImage as ImageDocument;
            ImageDocument outputImageDocument = outputImage as ImageDocument;

            // Documents take the full document initialization, including ROI and pyramid handling.
            if (outputImageDocument != null)
            {
                this.InitializeOutputImageDocumentOverride(referenceImageDocument, outputImageDocument);
                return;
            }

            ImageSubBlock referenceImageSubBlock = referenceImage as ImageSubBlock;
            ImageSubBlock outputImageSubBlock = outputImage as ImageSubBlock;
            if (outputImageSubBlock != null)
            {
                // A sub block copies bounds and metadata from a different reference sub block; a
                // matching or missing reference leaves it unchanged.
                if (referenceImageSubBlock != null && outputImageSubBlock != referenceImageSubBlock)
                {
                    outputImageSubBlock.InitializeFrom(referenceImageSubBlock, ImageSubBlockInitializeModes.Bounds | ImageSubBlockInitializeModes.Metadata);
                }

                return;
            }

            ImageAccessor outputImageAccessor = outputImage as ImageAccessor;

            // Accessors are not initialized here; both paths leave them as they are.
            if (outputImageAccessor != null && outputImageAccessor.Bounds.ValidX && outputImageAccessor.Bounds.ValidY)
            {
                return;
            }
        }

        /// <summary>
        /// Called by the engine right before calling the 2d method Execute. This is a
        /// possibility to modify the given in and out coordinates.
        /// </summary>
        /// <param name="tileContext">The tile context.</param>
        protected virtual void PreExecute2d(TileContext tileContext)
        {
            // Outputs initialized at ROI size start at the ROI origin, so the tile is shifted into
            // their coordinates; output X 150 with ROI StartX 100 becomes 50.
            if (this.roiBounds != null && this.roiExterior == RoiExterior.None)
            {
                tileContext.OutputRect = new Int32Rect(
                    tileContext.OutputRect.X - this.roiBounds.StartX,
                    tileContext.OutputRect.Y - this.roiBounds.StartY,
                    tileContext.OutputRect.Width,
                    tileContext.OutputRect.Height);
            }

            // Clips both rects to the bounding rects, so tiles at the edge never address pixels
            // outside the images.
            tileContext.InputRect = tileContext.InputRect.Intersect(tileContext.InputBoundingRect, true);
            tileContext.OutputRect = tileContext.OutputRect.Intersect(tileContext.OutputBoundingRect, true);
        }

        /// <summary>
        /// Called by the engine right before calling the 3d method Execute. This is a
        /// possibility to modify the given in and out coordinates.
        /// Please calculate tight InputBox and Outputbox, this will fix slow 3d tiling
        /// processing.
        /// </summary>
        /// <param name="blockContext">The block context.</param>
        protected virtual void PreExecute3d(BlockContext blockContext)
        {
            // Same shift as in 2d, also in Z, for outputs initialized at ROI size.
            if (this.roiBounds != null && this.roiExterior == RoiExterior.None)
            {
                blockContext.OutputBox = new Int32Box(
                    blockContext.OutputBox.X - this.roiBounds.StartX,
                    blockContext.OutputBox.Y - this.roiBounds.StartY,
                    blockContext.OutputBox.Z - this.roiBounds.StartZ,
                    blockContext.OutputBox.Width,
                    blockContext.OutputBox.Height,
                    blockContext.OutputBox.Depth);
            }

            // Tight boxes keep each block within the images' bounding boxes.
            blockContext.InputBox = blockContext.InputBox.Intersect(blockContext.InputBoundingBox);
            blockContext.OutputBox = blockContext.OutputBox.Intersect(blockContext.OutputBoundingBox);
        }

        /// <summary>
        /// The 2d method to be called by the engine for each inner loop. This method is
        /// passed the tile context describing the geometry of the current loop.
        /// </summary>
        /// <param name="inputs2d">The inputs 2d array.</param>
        /// <param name="outputs2d">The outputs 2d array.</param>
        /// <param name="tileContext">The tile context.</param>
        protected virtual void Execute2d(Image2d[] inputs2d, Image2d[] outputs2d, TileContext tileContext)
        {
            // Reached only when a 2d run was chosen but the subclass did not override this
            // overload.
            throw new InvalidProgramException("Execute2d should have been overridden for 2d processing functions");
        }

        /// <summary>
        /// The 3d method to be called by the engine for each inner loop. This method is
        /// passed the block context describing the geometry of the current loop.
        /// </summary>
        /// <param name="inputs3d">The inputs 3d array.</param>
        /// <param name="outputs3d">The outputs 3d array.</param>
        /// <param name="blockContext">The block context.</param>
        protected virtual void Execute3d(Image3d[] inputs3d, Image3d[] outputs3d, BlockContext blockContext)
        {
            throw new InvalidProgramException("Execute3d should have been overridden for 3d processing functions");
        }

        /// <summary>
        /// Execute2d method for Image Accessor processing.
        /// When Execute2d is not overriden, it calls the function with ImageAccessor
        /// ImageAccessor based code processes tileinformation from the framework and passes the 2D tiles to their Process routine.
        /// This routine must also be overridden to actually do some useful processing.
        /// </summary>
        /// <param name="inputs2d">The input image accessors for this tile.</param>
        /// <param name="outputs2d">The output image accessors for this tile.</param>
        /// <param name="tileContext">The tile context.</param>
        protected virtual void Execute2d(ImageAccessor[] inputs2d, ImageAccessor[] outputs2d, TileContext tileContext)
        {
            // The accessor overload has the same rule: 2d functions must override one of the two.
            throw new InvalidProgramException("Execute2d should have been overridden for 2d processing functions");
        }

        /// <summary>
        /// Executes the image accessor 2d array.
        /// </summary>
        /// <param name="inputImageAccessorArray">The input image accessor array.</param>
        /// <param name="outputImageAccessorArray">The output image accessor array.</param>
        protected virtual void ExecuteImageAccessor2dArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            // Frees container memory outside the current subset before the tile processors
            // allocate.
            this.PreDeAllocation(inputImageAccessorArray, outputImageAccessorArray);

            // The as cast gives null if the factory built another context type; the context is
            // passed to the processor as is.
            Internal.SharedContext2d context = this.CreateAndInitializeSharedContext(inputImageAccessorArray, outputImageAccessorArray) as Internal.SharedContext2d;

            // UseTPL selects the processor variant; both get the same context.
            if (this.UseTPL)
            {
                SubImageTileProcessor2dTpl.Execute(context);
            }
            else
            {
                SubImageTileProcessor2d.Execute(context);
            }

            // After processing, only a low-memory state frees the accessors' own data.
            this.PostDeAllocation(inputImageAccessorArray, outputImageAccessorArray);
        }

        /// <summary>
        /// Executes the image accessor 3d array.
        /// </summary>
        /// <param name="inputImageAccessorArray">The input image accessor array.</param>
        /// <param name="outputImageAccessorArray">The output image accessor array.</param>
        protected virtual void ExecuteImageAccessor3dArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            // Same sequence as the 2d path with the 3d context and block processors.
            this.PreDeAllocation(inputImageAccessorArray, outputImageAccessorArray);

            SharedContext3d context = this.CreateAndInitializeSharedContext(inputImageAccessorArray, outputImageAccessorArray) as SharedContext3d;

            if (this.UseTPL)
            {
                SubImageTileProcessor3dTpl.Execute(context);
            }
            else
            {
                SubImageTileProcessor3d.Execute(context);
            }

            this.PostDeAllocation(inputImageAccessorArray, outputImageAccessorArray);
        }

        /// <summary>
        /// Pres the de allocation.
        /// </summary>
        /// <param name="inputImageAccessorArray">The input image accessors.</param>
        /// <param name="outputImageAccessorArray">The output image accessors.</param>
        protected virtual void PreDeAllocation(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            // Container mode: sub blocks that do not intersect the current accessors may be freed,
            // keeping the region being processed.
            this.DefaultDeAllocation(inputImageAccessorArray, outputImageAccessorArray, true);
        }

        /// <summary>
        /// Posts the de allocation.
        /// </summary>
        /// <param name="inputImageAccessorArray">The input image accessors.</param>
        /// <param name="outputImageAccessorArray">The output image accessors.</param>
        protected virtual void PostDeAllocation(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            // Frees the processed accessors themselves, and only when the memory manager reports
            // low memory.
            if (MemoryManager.IsMemoryLow)
            {
                this.DefaultDeAllocation(inputImageAccessorArray, outputImageAccessorArray, false);
            }
        }

        /// <summary>
        /// Gets the tiling reference2d.
        /// </summary>
        /// <param name="inputBoundingRectangle">The input bounding rectangle.</param>
        /// <param name="outputBoundingRectangle">The output bounding rectangle.</param>
        /// <returns></returns>
        protected virtual Int32Rect GetTilingReference2d(Int32Rect inputBoundingRectangle, Int32Rect outputBoundingRectangle)
        {
            // Example: input 800 x 600 and output 1000 x 500 give a reference of 1000 x 600 at
            // origin 0.
            return new Int32Rect(0, 0, Math.Max(inputBoundingRectangle.Width, outputBoundingRectangle.Width), Math.Max(inputBoundingRectangle.Height, outputBoundingRectangle.Height));
        }

        /// <summary>
        /// Gets the tiling reference3d.
        /// </summary>
        /// <param name="inputBoundingBox">The input bounding rectangle.</param>
        /// <param name="outputBoundingBox">The output bounding rectangle.</param>
        /// <returns></returns>
        protected virtual Int32Box GetTilingReference3d(Int32Box inputBoundingBox, Int32Box outputBoundingBox)
        {
            // Per axis the larger input or output extent, also for depth.
            return new Int32Box(0, 0, 0, Math.Max(inputBoundingBox.Width, outputBoundingBox.Width), Math.Max(inputBoundingBox.Height, outputBoundingBox.Height), Math.Max(inputBoundingBox.Depth, outputBoundingBox.Depth));
        }

        /// <summary>
        /// Overides the essoteric desktoplib nature of an image filter
        /// Gets the border2d.
        /// </summary>
        /// <returns></returns>
        protected virtual Image2dBorder GetBorder2d()
        {
            // No border by default; neighborhood filters override this to get overlapping tiles.
            return Image2dBorder.Empty;
        }

        /// <summary>
        /// Gets the border3d.
        /// </summary>
        /// <returns></returns>
        protected virtual Image3dBorder GetBorder3d()
        {
            return Image3dBorder.Empty;
        }

        /// <summary>
        /// Runs a sub function and reports its errors as subroutine errors of this function.
        /// </summary>
        /// <param name="subFunction">The sub function.</param>
        protected void RunSubFunction(FunctionBase subFunction)
        {
            // Any sub function error is rethrown as a subroutine error naming this function and
            // the sub function.
            this.RunSubFunction(subFunction, new Action<Exception>(exception =>
            {
                throw ProcessingExceptionHelper.SubroutineError(this.Name, subFunction.Name, exception);
            }));
        }

        /// <summary>
        /// Waits while the function is paused and checks for cancellation.
        /// </summary>
        /// <returns><c>true</c> if cancellation is pending; otherwise, <c>false</c>.</returns>
        /// <exception cref="OperationCanceledException">Is thrown if cancellation is pending.</exception>
        protected bool CheckCancel()
        {
            WaitHandle[] handles = this.paused;
            if (handles != null)
            {
                // Blocks while paused; either signalled handle ends the wait, so a cancel also
                // wakes a paused run.
                WaitHandle.WaitAny(handles);
            }

            // A pending cancel throws here, so callers of CheckCancel stop by exception.
            if (this.ExecuteSite.CancellationPending)
            {
                throw new OperationCanceledException();
            }

            return this.ExecuteSite.CancellationPending;
        }

        /// <summary>
        /// Sets the progress of the processed tiles.
        /// </summary>
        /// <param name="processed">The number of processed tiles.</param>
        /// <param name="total">The total number of tiles.</param>
        protected void SetTileProgress(int processed, int total)
        {
            lock (this.GetSyncObject())
            {
                // A new processed count lowers the floor to -1, since AdjustStepPercentage now
                // scales by the new tile count.
                if (this.tilesProcessed != processed)
                {
                    this.lastStepPercentage = -1;
                }

                this.tilesTotal = total;
                this.tilesProcessed = processed;
                // Reports processed of total; AdjustStepPercentage, called from SetProgressCore,
                // then scales by loops and tiles, e.g. 3 of 8 tiles gives 37 before loop scaling.
                this.SetProgress(processed, total, null);
            }
        }

        #endregion

        #region Output initialization

        /// <summary>
        /// Gets the images as image documents, replacing other images by empty documents.
        /// </summary>
        /// <param name="images">The image list.</param>
        /// <returns>The image document array.</returns>
        private static ImageDocument[] GetDataAsNameSpaceImageArray(IList<IImage> images)
        {
            // An empty list yields null, which makes PreExecuteOverride skip document
            // initialization for it.
            if (images.Count == 0)
            {
                return null;
            }

            ImageDocument[] documents = new ImageDocument[images.Count];
            for (int index = 0; index < images.Count; index++)
            {
                ImageDocument document = images[index] as ImageDocument;
                // A non-document entry becomes a new empty document to be initialized and stored
                // back as the output.
                documents[index] = document ?? new ImageDocument();
            }

            return documents;
        }

        /// <summary>
        /// Initializes the output image documents.
        /// </summary>
        /// <param name="inputsAsImageDocument">The input documents.</param>
        /// <param name="outputsAsImageDocument">The output documents.</param>
        private void InitializeOutputs(ImageDocument[] inputsAsImageDocument, ImageDocument[] outputsAsImageDocument)
        {
            int inputCount = this.inputImages.Count;
            int outputCount = this.outputImages.Count;
            double meanValue = 0d;

            for (int outputIndex = 0; outputIndex < outputCount; outputIndex++)
            {
                ImageDocument output = outputsAsImageDocument[outputIndex];
                // With inputs, the first input is the reference for every output.
                if (inputCount > 0)
                {
                    ImageDocument reference = inputsAsImageDocument[0];
                    // The mean is computed once, at output 0, as the average of the component
                    // histogram means (10, 20, 30 gives 20), and reused for later outputs.
                    if (outputIndex == 0 && reference != null && this.roiExterior == RoiExterior.Mean)
                    {
                        HistogramCollection histograms = reference.CreateAccessor().GetHistogram(StatisticsEvaluationMode.ComponentWise);
                        if (histograms != null)
                        {
                            foreach (Histogram histogram in histograms)
                            {
                                meanValue += histogram.Mean;
                            }

                            meanValue /= histograms.Count;
                        }
                    }

                    bool isInplace = false;
                    // An output is in place when it is the same object as any input.
                    for (int inputIndex = 0; inputIndex < inputCount; inputIndex++)
                    {
                        if (inputsAsImageDocument[inputIndex] == output)
                        {
                            isInplace = true;
                        }
                    }

                    if (isInplace)
                    {
                        // Without in-place support a temporary document receives the results; the
                        // real output keeps the input data until PostExecuteOverride copies back.
                        if (!this.canProcessInplace)
                        {
                            // The reference's pyramid is marked for recalculation because its data
                            // will be replaced.
                            reference.SetPyramidRecalculationNeeded(true);
                            ImageDocument inplaceOutput = new ImageDocument();
                            this.InitializeOutputImageOverride(reference, inplaceOutput);
                            if (this.inplaceOutputs == null)
                            {
                                this.inplaceOutputs = new IImage[outputCount];
                            }

                            this.inplaceOutputs[outputIndex] = inplaceOutput;
                        }
                    }
                    else
                    {
                        this.InitializeOutputImageOverride(reference, output);
                    }

                    // Exterior handling runs after initialization: Mean fills the output, and
                    // ReferenceValues copies the reference when pixel types and bounds match.
                    if (this.roiBounds != null)
                    {
                        switch (this.roiExterior)
                        {
                            case RoiExterior.Mean:
                                output.CreateAccessor().Fill((float)meanValue);
                                break;
                            case RoiExterior.ReferenceValues:
                                if (reference.PixelType == output.PixelType && reference.Bounds.Matches(output.Bounds))
                                {
                                    CopyImageFlat copy = new CopyImageFlat();
                                    copy.Input = reference;
                                    copy.Output = output;
                                    // Metadata is saved before the copy and restored after, so the
                                    // copy does not replace the output's metadata.
                                    ImageMetadataStore metadata = output.Metadata.Clone();
                                    this.RunSubFunction(copy);
                                    output.SetMetadata(metadata);
                                }

                                break;
                        }
                    }
                }
                else
                {
                    this.InitializeOutputImageOverride(null, output);
                }

                // Exterior None zero-fills the output that was initialized at ROI size.
                if (this.roiBounds != null && this.roiExterior == RoiExterior.None)
                {
                    output.CreateAccessor().Fill(0f);
                }

                // Storing the output replaces placeholder entries with the documents created above
                // and raises the collection's change event.
                this.outputImages[outputIndex] = output;
                // Raises the document's data change after initialization.
                output.RaiseDataChanged();
            }
        }

        /// <summary>
        /// Initializes the output image sub blocks.
        /// </summary>
        /// <param name="inputsAsImageSubBlock">The input sub blocks.</param>
        /// <param name="outputsAsImageSubBlock">The output sub blocks.</param>
        private void InitializeOutputs(ImageSubBlock[] inputsAsImageSubBlock, ImageSubBlock[] outputsAsImageSubBlock)
        {
            int inputCount = this.inputImages.Count;
            int outputCount = this.outputImages.Count;
            double meanValue = 0d;

            for (int outputIndex = 0; outputIndex < outputCount; outputIndex++)
            {
                ImageSubBlock output = outputsAsImageSubBlock[outputIndex];
                // Needs an input array, because the collection version passes null once an input
                // runs out of sub blocks.
                if (inputCount > 0 && inputsAsImageSubBlock != null)
                {
                    ImageSubBlock reference = inputsAsImageSubBlock[0];
                    if (outputIndex == 0 && reference != null && this.roiExterior == RoiExterior.Mean)
                    {
                        HistogramCollection histograms = reference.GetHistogram() as HistogramCollection;
                        if (histograms != null)
                        {
                            foreach (Histogram histogram in histograms)
                            {
                                meanValue += histogram.Mean;
                            }

                            meanValue /= histograms.Count;
                        }
                    }

                    // In place again means reference equality with any input sub block.
                    bool isInplace = false;
                    for (int inputIndex = 0; inputIndex < inputCount; inputIndex++)
                    {
                        if (inputsAsImageSubBlock[inputIndex] == output)
                        {
                            isInplace = true;
                        }
                    }

                    if (isInplace)
                    {
                        if (!this.canProcessInplace)
                        {
                            // A temporary sub block takes the results when in-place processing is
                            // not allowed.
                            ImageSubBlock inplaceOutput = new ImageSubBlock();
                            this.InitializeOutputImageOverride(reference, inplaceOutput);
                            if (this.inplaceOutputs == null)
                            {
                                this.inplaceOutputs = new IImage[outputCount];
                            }

                            this.inplaceOutputs[outputIndex] = inplaceOutput;
                        }
                    }
                    else
                    {
                        this.InitializeOutputImageOverride(reference, output);
                    }

                    if (this.roiBounds != null)
                    {
                        switch (this.roiExterior)
                        {
                            case RoiExterior.Mean:
                                // Mean fills the whole sub block; processing then overwrites the
                                // ROI part.
                                output.Fill((float)meanValue);
                                break;
                            case RoiExterior.ReferenceValues:
                                // ReferenceValues copies only when pixel type and bounds match;
                                // otherwise the exterior is left as initialized.
                                if (reference.PixelType == output.PixelType && reference.Bounds.Matches(output.Bounds))
                                {
                                    CopyImageFlat copy = new CopyImageFlat();
                                    copy.Input = reference;
                                    copy.Output = output;
                                    this.RunSubFunction(copy);
                                }

                                break;
                        }
                    }
                }
                else
                {
                    this.InitializeOutputImageOverride(null, output);
                }

                if (this.roiBounds != null && this.roiExterior == RoiExterior.None)
                {
                    output.Fill(0f);
                }

                // Writes the sub block back into outputImages; the collection version puts the
                // collections back afterwards.
                this.outputImages[outputIndex] = output;
            }
        }

        /// <summary>
        /// Initializes the output image accessors.
        /// </summary>
        /// <param name="inputsAsImageAccessor">The input image accessors.</param>
        /// <param name="outputsAsImageAccessor">The output image accessors.</param>
        private void InitializeOutputs(ImageAccessor[] inputsAsImageAccessor, ImageAccessor[] outputsAsImageAccessor)
        {
            int inputCount = this.inputImages.Count;
            int outputCount = this.outputImages.Count;
            double meanValue = 0d;

            for (int outputIndex = 0; outputIndex < outputCount; outputIndex++)
            {
                ImageAccessor output = outputsAsImageAccessor[outputIndex];
                if (inputCount > 0)
                {
                    // The first input accessor is the reference for all outputs.
                    ImageAccessor reference = inputsAsImageAccessor[0];
                    if (outputIndex == 0 && reference != null && this.roiExterior == RoiExterior.Mean)
                    {
                        HistogramCollection histograms = reference.GetHistogram(StatisticsEvaluationMode.ComponentWise);
                        if (histograms != null)
                        {
                            foreach (Histogram histogram in histograms)
                            {
                                meanValue += histogram.Mean;
                            }

                            meanValue /= histograms.Count;
                        }
                    }

                    bool isInplace = false;
                    for (int inputIndex = 0; inputIndex < inputCount; inputIndex++)
                    {
                        if (inputsAsImageAccessor[inputIndex] == output)
                        {
                            isInplace = true;
                        }
                    }

                    if (isInplace)
                    {
                        if (!this.canProcessInplace)
                        {
                            // The temporary accessor is created as a standalone instance from the
                            // reference, not tied to the input's container.
                            ImageAccessor inplaceOutput = ImageAccessor.CreateStandaloneInstance(reference);
                            this.InitializeOutputImageOverride(reference, inplaceOutput);
                            if (this.inplaceOutputs == null)
                            {
                                this.inplaceOutputs = new IImage[outputCount];
                            }

                            this.inplaceOutputs[outputIndex] = inplaceOutput;
                        }
                    }
                    else
                    {
                        this.InitializeOutputImageOverride(reference, output);
                    }

                    // Same exterior handling as for documents, without saving and restoring
                    // metadata.
                    if (this.roiBounds != null)
                    {
                        switch (this.roiExterior)
                        {
                            case RoiExterior.Mean:
                                output.Fill((float)meanValue);
                                break;
                            case RoiExterior.ReferenceValues:
                                if (reference.PixelType == output.PixelType && reference.Bounds.Matches(output.Bounds))
                                {
                                    CopyImageFlat copy = new CopyImageFlat();
                                    copy.Input = reference;
                                    copy.Output = output;
                                    this.RunSubFunction(copy);
                                }

                                break;
                        }
                    }
                }
                else
                {
                    this.InitializeOutputImageOverride(null, output);
                }

                if (this.roiBounds != null && this.roiExterior == RoiExterior.None)
                {
                    output.Fill(0f);
                }

                // Stores the accessor back into outputImages at the same index.
                this.outputImages[outputIndex] = output;
            }
        }

        /// <summary>
        /// Initializes the output image sub block collections sub block by sub block.
        /// </summary>
        /// <param name="inputsAsImageSubBlockCollection">The input sub block collections.</param>
        /// <param name="outputsAsImageSubBlockCollection">The output sub block collections.</param>
        private void InitializeOutputs(ImageSubBlockCollection[] inputsAsImageSubBlockCollection, ImageSubBlockCollection[] outputsAsImageSubBlockCollection)
        {
            int subBlockCount = 0;
            ImageSubBlock[] inputSubBlocks = null;
            ImageSubBlock[] outputSubBlocks = null;

            if (inputsAsImageSubBlockCollection != null)
            {
                inputSubBlocks = new ImageSubBlock[inputsAsImageSubBlockCollection.Length];
            }

            if (outputsAsImageSubBlockCollection != null)
            {
                outputSubBlocks = new ImageSubBlock[outputsAsImageSubBlockCollection.Length];
                // The first output collection sets the sub block count; without outputs the count
                // is 0 and nothing runs.
                subBlockCount = outputsAsImageSubBlockCollection[0].Count;
            }

            for (int subBlockIndex = 0; subBlockIndex < subBlockCount; subBlockIndex++)
            {
                if (inputSubBlocks != null)
                {
                    for (int inputIndex = 0; inputIndex < inputSubBlocks.Length; inputIndex++)
                    {
                        if (subBlockIndex < inputsAsImageSubBlockCollection[inputIndex].Count)
                        {
                            inputSubBlocks[inputIndex] = inputsAsImageSubBlockCollection[inputIndex][subBlockIndex];
                        }
                        else
                        {
                            // Once any input runs out, inputSubBlocks stays null for all later
                            // indexes; with 2 input blocks and 4 output blocks, blocks 2 and 3 are
                            // initialized without a reference.
                            inputSubBlocks = null;
                            break;
                        }
                    }
                }

                if (outputSubBlocks != null)
                {
                    for (int outputIndex = 0; outputIndex < outputSubBlocks.Length; outputIndex++)
                    {
                        outputSubBlocks[outputIndex] = outputsAsImageSubBlockCollection[outputIndex][subBlockIndex];
                    }

                    // Each sub block index goes through the sub block overload, which also writes
                    // into outputImages.
                    this.InitializeOutputs(inputSubBlocks, outputSubBlocks);
                }
            }

            // The sub block pass writes each block into its output's place; the collections go
            // back there.
            for (int outputIndex = 0; outputSubBlocks != null && outputIndex < outputSubBlocks.Length; outputIndex++)
            {
                // Puts the collections back over the single sub blocks the per-block pass stored.
                this.outputImages[outputIndex] = outputsAsImageSubBlockCollection[outputIndex];
            }
        }

        #endregion

        #region Image access and state handling

        /// <summary>
        /// Freezes the events of the images while the function runs asynchronously.
        /// </summary>
        private void BeginAccessToImages()
        {
            // Only async runs freeze events; EndAccessToImages must be called with the same
            // RunsAsync state to unfreeze them.
            if (this.RunsAsync)
            {
                foreach (object image in this.InputImages)
                {
                    IFreezeEvents freezeEvents = image as IFreezeEvents;
                    if (freezeEvents != null)
                    {
                        freezeEvents.FreezeEvents(true);
                    }
                }

                foreach (object image in this.OutputImages)
                {
                    IFreezeEvents freezeEvents = image as IFreezeEvents;
                    if (freezeEvents != null)
                    {
                        freezeEvents.FreezeEvents(true);
                    }
                }
            }
        }

        /// <summary>
        /// Unfreezes the events of the images after an asynchronous run.
        /// </summary>
        private void EndAccessToImages()
        {
            // Mirrors BeginAccessToImages image by image; PostExecuteOverride calls it first.
            if (this.RunsAsync)
            {
                foreach (object image in this.InputImages)
                {
                    IFreezeEvents freezeEvents = image as IFreezeEvents;
                    if (freezeEvents != null)
                    {
                        freezeEvents.FreezeEvents(false);
                    }
                }

                foreach (object image in this.OutputImages)
                {
                    IFreezeEvents freezeEvents = image as IFreezeEvents;
                    if (freezeEvents != null)
                    {
                        freezeEvents.FreezeEvents(false);
                    }
                }
            }
        }

        private void InputImagesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.OnPropertyChanged("InputImages");
            // Only Add and Replace resize per-channel parameters; removing inputs leaves the lists
            // as they are.
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
                this.InitializeMultiChannelParameters(sender as ObservableCollection<IImage>);
            }
        }

        private void OutputImagesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only announces the change; outputs do not affect channel counts.
            this.OnPropertyChanged("OutputImages");
        }

        /// <summary>
        /// Copies the parameters of this function to the target function.
        /// </summary>
        /// <param name="targetFunction">The target function.</param>
        /// <param name="copyInputReference">Whether to copy the input image references.</param>
        /// <param name="copyOutputReference">Whether to copy the output image references.</param>
        public virtual void CloneParameters(ImageProcessingFunction targetFunction, bool copyInputReference, bool copyOutputReference)
        {
            // Image references are copied first, so the target's channel count fits when
            // per-channel values load.
            if (copyInputReference)
            {
                IList<IImage> inputs = this.GetInputImages();
                targetFunction.SetInputs(inputs);
            }

            if (copyOutputReference)
            {
                IList<IImage> outputs = this.GetOutputImages();
                targetFunction.SetOutputs(outputs);
            }

            // Parameters pass through an XML storage named after the key with spaces removed and
            // encoded as an XML name.
            XStorage storage = new XStorage(XmlConvert.EncodeName(this.Key.Replace(" ", string.Empty)));
            this.SaveToXml(storage);
            // The target's LoadFromXml throws if the target is running.
            targetFunction.LoadFromXml(storage);
        }

        /// <summary>
        /// Sets the images and loads this instance's properties from a storage.
        /// </summary>
        /// <param name="storage">The storage.</param>
        /// <param name="inputImages">The input images.</param>
        /// <param name="outputImages">The output images.</param>
        public void LoadFromXml(IXStorage storage, IList<IImage> inputImages, IList<IImage> outputImages)
        {
            // Images are set before loading, so per-channel values load for the new inputs'
            // channel count.
            if (inputImages != null)
            {
                this.SetInputImages(inputImages);
            }

            if (outputImages != null)
            {
                this.SetOutputImages(outputImages);
            }

            this.LoadFromXml(storage);
        }

        /// <summary>
        /// Loads the function parameters from a storage.
        /// </summary>
        /// <param name="storage">The storage.</param>
        protected virtual void LoadFromXmlCore(IXStorage storage)
        {
            // Loading during execution would change parameters the tiles are reading, so it
            // throws.
            if (this.IsRunning || this.isCoreRunning)
            {
                throw new ImageProcessingException("Parameters may not be set during execution.");
            }

            // The current values are the defaults when an element is missing.
            this.MultiChannelParameterIndex = storage.GetElementValue("MultiChannelParameterIndex", this.MultiChannelParameterIndex);
            this.OverruleMultiChannelParameterIndex = storage.GetElementValue("OverruleMultiChannelParameterIndex", this.OverruleMultiChannelParameterIndex);
            this.CanProcessInplace = storage.GetElementValue("CanProcessInplace", this.canProcessInplace);

            // Categories are compared with ==, so a property whose category combines flags matches
            // neither check and is not loaded.
            PropertyInfo[] properties = this.GetType().GetProperties();
            foreach (PropertyInfo propertyInfo in properties)
            {
                if (!propertyInfo.CanRead)
                {
                    continue;
                }

                bool isParameter = false;
                bool isMultiChannel = false;
                object[] customAttributes = propertyInfo.GetCustomAttributes(false);
                if (customAttributes != null && customAttributes.Length > 0)
                {
                    foreach (object o in customAttributes)
                    {
                        FunctionPropertyAttribute attribute = o as FunctionPropertyAttribute;
                        if (attribute != null)
                        {
                            if (attribute.Category == FunctionPropertyCategories.Parameter)
                            {
                                isParameter = true;
                            }

                            if (attribute.Category == FunctionPropertyCategories.MultiChannel)
                            {
                                isMultiChannel = true;
                            }
                        }
                    }
                }

                // Read-only properties are skipped, even when they carry a parameter attribute.
                if ((isParameter || isMultiChannel) && propertyInfo.GetSetMethod() != null)
                {
                    if (isParameter && !isMultiChannel)
                    {
                        // -1 loads a single value through the property setter.
                        GetElementValue(storage, this, propertyInfo, -1);
                    }
                    else
                    {
                        // Per-channel values sit under the property's element as children c0, c1
                        // and so on; only the current channel count is read, so stored c2 and c3
                        // are ignored with 2 channels.
                        IXStorage propertyStorage = storage.GetElement(propertyInfo.Name);
                        if (propertyStorage != null)
                        {
                            int channelCount = this.MultiChannelCount;
                            for (int channelIndex = 0; channelIndex < channelCount; channelIndex++)
                            {
                                IXStorage channelStorage = propertyStorage.GetElement("c" + channelIndex.ToString());
                                if (channelStorage != null)
                                {
                                    GetElementValue(channelStorage, this, propertyInfo, channelIndex);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Saves the function parameters to a storage.
        /// </summary>
        /// <param name="storage">The storage.</param>
        protected virtual void SaveToXmlCore(IXStorage storage)
        {
            // Indexes and the in-place flag are written as invariant strings first; loading reads
            // them back before the properties.
            storage.AddElementValue("OverruleMultiChannelParameterIndex", PropertyConverter.GetInvariantStringFromInt32(this.OverruleMultiChannelParameterIndex));
            storage.AddElementValue("MultiChannelParameterIndex", PropertyConverter.GetInvariantStringFromInt32(this.MultiChannelParameterIndex));
            storage.AddElementValue("CanProcessInplace", PropertyConverter.GetInvariantStringFromBoolean(this.canProcessInplace));

            PropertyInfo[] properties = this.GetType().GetProperties();
            foreach (PropertyInfo propertyInfo in properties)
            {
                if (!propertyInfo.CanRead)
                {
                    continue;
                }

                bool isParameter = false;
                bool isMultiChannel = false;
                object[] customAttributes = propertyInfo.GetCustomAttributes(false);
                if (customAttributes != null && customAttributes.Length > 0)
                {
                    foreach (object o in customAttributes)
                    {
                        FunctionPropertyAttribute attribute = o as FunctionPropertyAttribute;
                        if (attribute != null)
                        {
                            if (attribute.Category == FunctionPropertyCategories.Parameter)
                            {
                                isParameter = true;
                            }

                            if (attribute.Category == FunctionPropertyCategories.MultiChannel)
                            {
                                isMultiChannel = true;
                            }
                        }
                    }
                }

                if ((isParameter || isMultiChannel) && propertyInfo.GetSetMethod() != null)
                {
                    if (isParameter && !isMultiChannel)
                    {
                        AddElementValue(storage, this, propertyInfo, -1);
                    }
                    else
                    {
                        // A primary document input adds each channel's display name, and the count
                        // is capped by its display channels.
                        ImageDocument primaryInput = this.GetPrimaryInputImage() as ImageDocument;
                        IXStorage propertyStorage = storage.AddElement(propertyInfo.Name);
                        int channelCount = this.MultiChannelCount;
                        if (primaryInput != null)
                        {
                            channelCount = Math.Min(channelCount, primaryInput.Metadata.DisplaySetting.Channels.Count);
                        }

                        for (int channelIndex = 0; channelIndex < channelCount; channelIndex++)
                        {
                            IXStorage channelStorage = propertyStorage.AddElement("c" + channelIndex.ToString());
                            if (primaryInput != null)
                            {
                                channelStorage.AddElementValue("Name", primaryInput.Metadata.DisplaySetting.Channels[channelIndex].Name);
                            }

                            // The index is stored with each channel, next to its value element.
                            channelStorage.AddElementValue("Index", PropertyConverter.GetInvariantStringFromInt32(channelIndex));
                            AddElementValue(channelStorage, this, propertyInfo, channelIndex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the channel values of a multi channel parameter from one function to another.
        /// </summary>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <param name="sourceFunction">The source function.</param>
        /// <param name="destinationFunction">The destination function.</param>
        public static void CopyMultiChannelParameter(string parameterName, ImageProcessingFunction sourceFunction, ImageProcessingFunction destinationFunction)
        {
            // Only when both functions have the parameter in their metadata; other names are
            // ignored.
            if (sourceFunction.Metadata.ContainsKey(parameterName) && destinationFunction.Metadata.ContainsKey(parameterName))
            {
                bool changed = false;
                // Only channels that both functions have are copied.
                int channelCount = Math.Min(sourceFunction.MultiChannelCount, destinationFunction.MultiChannelCount);
                for (int channelIndex = 0; channelIndex < channelCount; channelIndex++)
                {
                    object value = sourceFunction.GetChannelParameterValue(parameterName, channelIndex);
                    if (destinationFunction.SetChannelParameterValue(parameterName, value, channelIndex))
                    {
                        changed = true;
                    }
                }

                // One PropertyChanged on the destination, and only if at least one channel was
                // set.
                if (changed)
                {
                    destinationFunction.OnPropertyChanged(parameterName);
                }
            }
        }

        /// <summary>
        /// Resets the internal processing state.
        /// </summary>
        protected virtual void ResetInternalState()
        {
            // Fields are set directly, bypassing the CurrentLoopIndex setter, so no progress is
            // reported from here.
            this.lastStepPercentage = 0;
            this.currentLoopIndex = 0;
            this.isCoreRunning = false;
            this.totalLoopCount = 1;
            this.skipChannels = null;
            // Dropping the factory makes the next run pick one that fits the current
            // ProcessingDimension.
            this.SharedContextFactory = null;
            this.inputImageAccessorCollections = null;
            this.outputImageAccessorCollections = null;
        }

        /// <summary>
        /// Copies the temporary inplace outputs to the real outputs and disposes them.
        /// </summary>
        private void CopyInplaceOutputsToInputsAndDiscardInplaceOutputs()
        {
            for (int index = 0; index < this.outputImages.Count; index++)
            {
                // Only outputs that got a temporary in-place result are handled.
                if (this.inplaceOutputs != null && this.inplaceOutputs[index] != null)
                {
                    CopyImage copy = new CopyImage();
                    copy.Input = this.inplaceOutputs[index];
                    copy.Output = this.outputImages[index];
                    // On cancel the copy is skipped and the output keeps its previous data; the
                    // temporary result is still released.
                    if (!this.ExecuteSite.CancellationPending)
                    {
                        this.RunSubFunction(copy);
                    }

                    // Released by concrete type: documents, sub blocks and accessors are disposed,
                    // collections are cleared.
                    ImageDocument document = this.inplaceOutputs[index] as ImageDocument;
                    if (document != null)
                    {
                        document.Dispose();
                    }

                    ImageSubBlock subBlock = this.inplaceOutputs[index] as ImageSubBlock;
                    if (subBlock != null)
                    {
                        subBlock.Dispose();
                    }

                    ImageAccessor accessor = this.inplaceOutputs[index] as ImageAccessor;
                    if (accessor != null)
                    {
                        accessor.Dispose();
                    }

                    ImageSubBlockCollection subBlockCollection = this.inplaceOutputs[index] as ImageSubBlockCollection;
                    if (subBlockCollection != null)
                    {
                        subBlockCollection.Clear();
                    }

                    this.inplaceOutputs[index] = null;
                }
            }

            // The array is cleared even when no slot had a temporary result.
            this.inplaceOutputs = null;
        }

        /// <summary>
        /// Removes the skipped channels from the output documents and renumbers the remaining channels.
        /// </summary>
        private void RemoveSkippedChannelsFromOutputDocuments()
        {
            bool[] skipped = this.GetSkipped();
            bool anySkipped = skipped.Any(isSkipped => isSkipped);
            // All skipped clears the outputs; none skipped returns without changes.
            bool allSkipped = anySkipped && !skipped.Any(isSkipped => !isSkipped);

            if (allSkipped)
            {
                this.ClearOutputDocuments();
                return;
            }

            if (!anySkipped)
            {
                return;
            }

            foreach (ImageDocument document in this.OutputImages.OfType<ImageDocument>())
            {
                SubsetBounds bounds = document.Bounds.Clone();
                for (int channelIndex = 0; channelIndex < skipped.Length; channelIndex++)
                {
                    if (skipped[channelIndex])
                    {
                        bounds.StartC = channelIndex;
                        bounds.SizeC = 1;
                        // The clone keeps the document's other dimensions and narrows C to one
                        // channel, so only that channel's sub blocks are removed.
                        document.SubBlocks.Remove(subBlock => subBlock.Bounds.ValidC && subBlock.Bounds.IntersectsWith(bounds));
                    }
                }

                ImageSubBlockCollection subBlocks = document.SubBlocks;
                int newChannelIndex = 0;
                // Remaining channels are renumbered in order; with skipped flags F, T, F the
                // blocks of channel 2 get StartC 1.
                for (int channelIndex = 0; channelIndex < skipped.Length; channelIndex++)
                {
                    bounds.StartC = channelIndex;
                    bounds.SizeC = 1;

                    bool hasChannel = false;
                    for (int index = 0; index < subBlocks.Count; index++)
                    {
                        SubsetBounds subBlockBounds = subBlocks[index].Bounds;
                        if (subBlockBounds.ValidC && subBlockBounds.IntersectsWith(bounds))
                        {
                            hasChannel = true;
                            break;
                        }
                    }

                    if (hasChannel)
                    {
                        for (int index = 0; index < subBlocks.Count; index++)
                        {
                            SubsetBounds subBlockBounds = subBlocks[index].Bounds;
                            if (subBlockBounds.ValidC && subBlockBounds.IntersectsWith(bounds))
                            {
                                subBlockBounds.StartC = newChannelIndex;
                            }
                        }

                        newChannelIndex++;
                    }
                }

                if (document.Metadata.DisplaySetting.Channels != null)
                {
                    ChannelSettingCollection channels = document.Metadata.DisplaySetting.Channels;
                    // Display channels are removed from the end, so RemoveAt does not shift
                    // indexes still to be visited.
                    for (int channelIndex = Math.Min(skipped.Length, channels.Count) - 1; channelIndex >= 0; channelIndex--)
                    {
                        if (skipped[channelIndex])
                        {
                            channels.RemoveAt(channelIndex);
                        }
                    }

                    document.RaiseDataChanged();
                }
            }
        }

        /// <summary>
        /// Gets the channels that were skipped.
        /// </summary>
        /// <returns>A flag per channel telling whether it was skipped.</returns>
        private bool[] GetSkipped()
        {
            // Starts from the wrapper-based flags and adds channels whose stored mode is
            // SkipChannel; an existing skipChannels array is updated in place.
            bool[] skipped = this.skipChannels ?? new bool[this.MultiChannelCount];
            for (int channelIndex = 0; channelIndex < this.MultiChannelCount; channelIndex++)
            {
                object value = MultiChannelHelpers.GetMultiChannelValue(channelIndex, this.Metadata, "ChannelProcessingMode");
                if (value != null && (ChannelProcessingMode)value == ChannelProcessingMode.SkipChannel)
                {
                    skipped[channelIndex] = true;
                }
            }

            return skipped;
        }

        /// <summary>
        /// Removes all data and channels from the output documents.
        /// </summary>
        private void ClearOutputDocuments()
        {
            // Clears sub blocks and display channels; DataChanged is raised only for documents
            // with a channel list.
            foreach (ImageDocument document in this.OutputImages.OfType<ImageDocument>())
            {
                document.SubBlocks.Clear();
                if (document.Metadata.DisplaySetting.Channels != null)
                {
                    document.Metadata.DisplaySetting.Channels.Clear();
                    document.RaiseDataChanged();
                }
            }
        }

        /// <summary>
        /// Frees memory of image data when the memory load exceeds the maximum memory load percentage.
        /// </summary>
        /// <param name="inputImageAccessors">The input image accessors.</param>
        /// <param name="outputImageAccessors">The output image accessors.</param>
        /// <param name="deAllocateContainer">Whether to free the sub blocks of the containers outside the accessor bounds.</param>
        private void DefaultDeAllocation(ImageAccessor[] inputImageAccessors, ImageAccessor[] outputImageAccessors, bool deAllocateContainer)
        {
            MemoryInfo memoryInfo = new MemoryInfo();
            // The percentage is clamped to 0..100 for comparison against the current memory load.
            double maxMemoryLoad = this.MaxMemoryLoadPercentage;
            int makeSpaceLevel = 2;

            lock (this.deallocationLock)
            {
                maxMemoryLoad = Math.Max(0d, Math.Min(100d, maxMemoryLoad));
                // The count comes from inputs when present, otherwise from outputs; zero means
                // nothing to free.
                int count = inputImageAccessors != null ? inputImageAccessors.Length : outputImageAccessors != null ? outputImageAccessors.Length : 0;
                // Nothing happens with no accessors, a non-positive setting, or a load below the
                // limit.
                if (count == 0 || this.MaxMemoryLoadPercentage <= 0 || memoryInfo.MemoryLoad < maxMemoryLoad)
                {
                    return;
                }

                List<ImageAccessor> accessors = new List<ImageAccessor>();
                if (inputImageAccessors != null)
                {
                    accessors.AddRange(inputImageAccessors);
                }

                if (outputImageAccessors != null)
                {
                    accessors.AddRange(outputImageAccessors);
                }

                foreach (ImageAccessor accessor in accessors)
                {
                    if (accessor == null)
                    {
                        continue;
                    }

                    // Container mode frees the container's sub blocks outside the accessor's
                    // bounds; otherwise the accessor's own data is freed.
                    if (deAllocateContainer)
                    {
                        if (accessor.Container != null)
                        {
                            foreach (ImageSubBlock subBlock in accessor.Container.SubBlocks)
                            {
                                if (!subBlock.Bounds.IntersectsWith(accessor.Bounds))
                                {
                                    subBlock.MakeSpace(makeSpaceLevel);
                                }
                            }
                        }
                    }
                    else
                    {
                        accessor.MakeSpace(makeSpaceLevel);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the factory creating the shared contexts for the current processing dimension.
        /// </summary>
        internal ISharedContextFactory SharedContextFactory
        {
            get
            {
                if (this.contextFactory != null)
                {
                    // A cached 2d factory is dropped once a processing dimension is set, and a
                    // cached 3d factory when it becomes None.
                    if ((this.contextFactory is SharedContextFactory2D && this.ProcessingDimension != ImageDimension.None) ||
                        (this.contextFactory is SharedContextFactory3D && this.ProcessingDimension == ImageDimension.None))
                    {
                        this.contextFactory = null;
                    }
                }

                if (this.contextFactory == null)
                {
                    // Any processing dimension selects 3d; the 3d constructor throws for
                    // dimensions it cannot use.
                    if (this.ProcessingDimension != ImageDimension.None)
                    {
                        this.contextFactory = new SharedContextFactory3D(this);
                    }
                    else
                    {
                        this.contextFactory = new SharedContextFactory2D(this);
                    }
                }

                return this.contextFactory;
            }
            // ResetInternalState sets null here, so the getter builds a new factory on next use.
            set
            {
                this.contextFactory = value;
            }
        }

        #endregion

        #region IXPersistable methods

        /// <summary>
        /// Gets or sets a value indicating whether the parameters of the last successful run are used to detect modifications.
        /// </summary>
        /// <value><c>true</c> if dirty handling is used; otherwise, <c>false</c>.</value>
        public bool UseDirtyHandling
        {
            get
            {
                return useDirtyHandling;
            }
            set
            {
                this.useDirtyHandling = value;
                // Turning dirty handling off drops the stored set, so turning it back on starts
                // with every run counting as modified.
                if (!value)
                {
                    this.lastSuccessfulParameterSet = null;
                }
            }
        }

        /// <summary>
        /// Gets the current parameters.
        /// </summary>
        /// <value>The current parameters.</value>
        public string[] CurrentParameters
        {
            // Computed on every get by reflection, not cached.
            get { return this.GetParameterValues(); }
        }


        /// <summary>
        /// Load this instance's properties from a Storage.
        /// </summary>
        /// <param name="st">The storage.</param>
        public void LoadFromXml(IXStorage st)
        {
            // The last successful set is loaded before the parameters, so it is already replaced
            // if LoadFromXmlCore then throws.
            this.LoadLastSuccessfulParameterSetFromXml(st);
            this.LoadFromXmlCore(st);
        }

        /// <summary>
        /// Save this instance's properties to a Storage.
        /// </summary>
        /// <param name="st">The storage.</param>
        public void SaveToXml(IXStorage st)
        {
            // The storage is emptied first, so repeated saves into it do not accumulate elements.
            st.RemoveNodes();
            this.SaveLastSuccessfulParameterSetToXml(st);
            this.SaveToXmlCore(st);
        }
        #endregion

        #region Public Parameter handling methods

        /// <summary>
        /// Load the last known successfull paramterset from a storage.
        /// </summary>
        /// <param name="st">The storage.</param>
        public void LoadLastSuccessfulParameterSetFromXml(IXStorage st)
        {
            IXStorage setStorage = st.GetElement(ImageProcessingFunction.LastSuccessfulParameterSetName);
            if (setStorage != null)
            {
                // Sized from the number of child elements and read by name as Parameter0,
                // Parameter1 and so on, with empty string for a missing name.
                this.lastSuccessfulParameterSet = new string[setStorage.GetElements(null).Length];

                for (int index = 0; index < this.lastSuccessfulParameterSet.Length; index++)
                {
                    string value = setStorage.GetElementValue("Parameter" + index.ToString(CultureInfo.InvariantCulture), string.Empty);
                    this.lastSuccessfulParameterSet[index] = value;
                }
            }
        }

        /// <summary>
        /// Save the last known successfull paramterset to a storage.
        /// </summary>
        /// <param name="st">The storage.</param>
        public void SaveLastSuccessfulParameterSetToXml(IXStorage st)
        {
            // Without a stored set nothing is written, and a later load keeps whatever set the
            // function had.
            if (this.lastSuccessfulParameterSet != null)
            {
                IXStorage setStorage = st.AddElement(ImageProcessingFunction.LastSuccessfulParameterSetName);
                for (int index = 0; index < this.lastSuccessfulParameterSet.Length; index++)
                {
                    setStorage.AddElementValue("Parameter" + index.ToString(CultureInfo.InvariantCulture), this.lastSuccessfulParameterSet[index]);
                }
            }
        }




        /// <summary>
        /// Check if any Parameters are modified
        /// </summary>
        public bool AreAnyParametersModified()
        {

            // True when dirty handling is off, when no successful run was recorded, or when the
            // sorted value lists differ.
            return !this.useDirtyHandling || this.lastSuccessfulParameterSet == null || !CompareParameterValues(this.lastSuccessfulParameterSet,
                                                                                                                this.GetParameterValues());
        }

        internal sealed override bool CanReuseLastResult()
        {
            // A result is reused only when nothing changed since the last successful run.
            return !this.AreAnyParametersModified();
        }

        /// <summary>
        /// Compare two arrays of parameters
        /// </summary>
        /// <param name="par1">The par1.</param>
        /// <param name="par2">The par2.</param>
        /// <returns>comparison result</returns>
        protected virtual bool CompareParameterValues(string[] par1, string[] par2)
        {
            // Element by element with ordinal string equality; a null list or different lengths
            // count as different.
            if (par1 == null || par2 == null)
            {
                return(false);
            }

            if (par1.Length != par2.Length)
            {
                return(false);
            }

            for (int n = 0; n < par1.Length; n++)
            {
                if (par1[n] != par2[n])
                {
                    return(false);
                }
            }

            return(true);
        }



        /// <summary>
        /// Reads the parameter values of this instance using reflection.
        /// It provides all Parameters additional when working with Images than just the dimension
        /// (otherwise the property propupdate in micro expert would not work)
        /// </summary>
        protected virtual string[] GetParameterValues()
        {
            // Builds one sorted string list that stands for all parameters and image states;
            // comparing two such lists is the dirty check.
            bool doesSupportMultiChannelProperties = false;
            Type type = this.GetType();
            PropertyInfo[] properties = type.GetProperties();
            List<string> stringValues = new List<string>();
            foreach (PropertyInfo propertyInfo in properties)
            {
                if (propertyInfo.CanRead)
                {
                    object[] customAttributes = propertyInfo.GetCustomAttributes(false);
                    if (customAttributes.Length >= 1)
                    {
                        foreach (object o in customAttributes)
                        {
                            FunctionPropertyAttribute attribute = o as FunctionPropertyAttribute;
                            if (attribute != null)
                            {

                                if (attribute.Category == FunctionPropertyCategories.PrimaryInputImage ||
                                    attribute.Category == FunctionPropertyCategories.InputImage ||
                                    attribute.Category == FunctionPropertyCategories.PrimaryOutputImage ||
                                    attribute.Category == FunctionPropertyCategories.OutputImage)
                                {
                                    // Image properties give their value plus the latest sub block
                                    // write time, so rewriting an input counts as a change.
                                    object propertyValue = propertyInfo.GetValue(this, null);
                                    if (propertyValue != null)
                                    {
                                        // The default DateTime is the smallest date, which any
                                        // recorded write time exceeds.
                                        DateTime max = new DateTime();
                                        if (propertyValue is ImageDocument)
                                        {
                                            ImageDocument document = propertyValue as ImageDocument;
                                            foreach (ImageSubBlock block in document.SubBlocks)
                                            {
                                                if (block.LastWriteAccessTime > max)
                                                {
                                                    max = block.LastWriteAccessTime;
                                                }
                                            }
                                        }
                                        else if (propertyValue is ImageAccessor)
                                        {
                                            ImageAccessor accessor = propertyValue as ImageAccessor;
                                            foreach (ImageSubBlock block in accessor.GetSubBlocks(accessor.Bounds))
                                            {
                                                if (block.LastWriteAccessTime > max)
                                                {
                                                    max = block.LastWriteAccessTime;
                                                }
                                            }
                                        }
                                        else if (propertyValue is ImageSubBlock)
                                        {
                                            max = (propertyValue as ImageSubBlock).LastWriteAccessTime;
                                        }
                                        else
                                        {
                                            // Other image kinds skip the rest of this attribute,
                                            // including the metadata entry below.
                                            continue;
                                        }

                                        // The date uses its default ToString, which follows the
                                        // current culture.
                                        stringValues.Add(propertyValue + "@" + max.ToString());
                                    }
                                }
                                // Image properties reach the else branch as well; they add a Name:
                                // value entry only if their name is a metadata key.
                                if (attribute.Category == FunctionPropertyCategories.MultiChannel)
                                {
                                    // Per-channel properties give one Name[i]: value entry per
                                    // channel.
                                    this.GetMultiChannelParameterValues(-1, propertyInfo).ForEach(x => stringValues.Add(x));
                                    doesSupportMultiChannelProperties = true;
                                }
                                else
                                {
                                    if (this.Metadata.ContainsKey(propertyInfo.Name))
                                    {
                                        object propertyValue = propertyInfo.GetValue(this, null);
                                        if (propertyValue != null)
                                        {
                                            stringValues.Add(propertyInfo.Name + ": " + propertyValue);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (doesSupportMultiChannelProperties)
            {
                // When per-channel properties exist, each image also adds per-channel write times,
                // so a change in one channel can be told apart.
                this.GetMultiChannelImageParameterValues(-1).ForEach(x => stringValues.Add(x));
            }

            ImageProcessingFunction function = this;
            // A ROI and its exterior mode count as parameters, so changing either forces a new
            // run.
            if (function != null && function.RoiBounds != null)
            {
                stringValues.Add("Image ROI: " + function.RoiBounds);
                stringValues.Add("Image ROI exterior: " + function.RoiExterior);
            }

            // Sorting makes the list independent of the order reflection returns properties in.
            stringValues.Sort();
            return stringValues.ToArray();
        }

        /// <summary>
        /// Reads the parameters of this instance using reflection.
        /// </summary>
        /// <param name="channelIndex">The index of the channel to return values for (-1: every channel).</param>
        /// <returns>The paramater's values.</returns>
        protected virtual string[] GetMultiChannelParameterValues(int channelIndex)
        {
            var stringValues = new List<string>();
            Type type = this.GetType();
            PropertyInfo[] properties = type.GetProperties();

            foreach (var property in properties)
            {
                if (property.CanRead)
                {
                    object[] customAttributes = property.GetCustomAttributes(false);

                    if (customAttributes.Length >= 1)
                    {
                        foreach (object o in customAttributes)
                        {
                            FunctionPropertyAttribute attribute = o as FunctionPropertyAttribute;

                            // Only properties in the MultiChannel category contribute; -1 means
                            // every channel.
                            if (attribute != null && attribute.Category == FunctionPropertyCategories.MultiChannel)
                            {
                                List<string> parameters = this.GetMultiChannelParameterValues(channelIndex, property);
                                parameters.ForEach(x => stringValues.Add(x));
                            }
                        }
                    }
                }
            }

            // Per-channel image write times are added for the same channel selection.
            this.GetMultiChannelImageParameterValues(channelIndex).ForEach(x => stringValues.Add(x));
            stringValues.Sort();

            return stringValues.ToArray();
        }

        /// <summary>
        /// Reads the multi-channel image parameters of this instance using reflection.
        /// </summary>
        /// <param name="channelIndex">The index of the channel to return values for (-1: every channel).</param>
        /// <returns>The parameters of the image's channels.</returns>
        protected virtual List<string> GetMultiChannelImageParameterValues(int channelIndex)
        {
            List<string> stringValues = new List<string>();
            Type type = this.GetType();
            PropertyInfo[] properties = type.GetProperties();

            foreach (PropertyInfo property in properties)
            {
                if (property.CanRead)
                {
                    object[] customAttributes = property.GetCustomAttributes(false);

                    if (customAttributes.Length >= 1)
                    {
                        foreach (object o in customAttributes)
                        {
                            FunctionPropertyAttribute attribute = o as FunctionPropertyAttribute;
                            if (attribute != null &&
                                (attribute.Category == FunctionPropertyCategories.PrimaryInputImage ||
                                 attribute.Category == FunctionPropertyCategories.InputImage ||
                                 attribute.Category == FunctionPropertyCategories.PrimaryOutputImage ||
                                 attribute.Category == FunctionPropertyCategories.OutputImage))
                            {
                                object propertyValue = property.GetValue(this, null);

                                if (propertyValue != null)
                                {
                                    DateTime max = new DateTime();
                                    // Documents, accessors and collections give their sub blocks;
                                    // a single sub block is handled further down.
                                    ImageSubBlockCollection subblocksFromPropertyValue = propertyValue is ImageDocument ? (propertyValue as ImageDocument).SubBlocks :
                                        propertyValue is ImageAccessor ? (propertyValue as ImageAccessor).GetAllSubBlocks() : propertyValue is ImageSubBlockCollection ? propertyValue as ImageSubBlockCollection : null;
                                    if (subblocksFromPropertyValue != null)
                                    {
                                        SubsetBounds bounds = propertyValue is ImageDocument ?
                                            (propertyValue as ImageDocument).Bounds :
                                            propertyValue is ImageAccessor ? (propertyValue as ImageAccessor).Bounds : propertyValue is ImageSubBlockCollection ? (propertyValue as ImageSubBlockCollection).Bounds : null;

                                        SubsetBounds subsetBounds = bounds.Clone();
                                        // One channel at a time: other dimensions stay as in the
                                        // image bounds and C is narrowed to size 1.
                                        subsetBounds.SizeC = 1;

                                        if (channelIndex < 0)
                                        {
                                            // For every channel, counting from 0 up to the image's
                                            // channel count; an image with SizeC 3 gives entries
                                            // [0], [1] and [2].
                                            subsetBounds.StartC = 0;
                                            while (subsetBounds.StartC < bounds.SizeC)
                                            {
                                                max = new DateTime();
                                                ImageSubBlockCollection subset = subblocksFromPropertyValue.GetSubset(subsetBounds);
                                                foreach (ImageSubBlock block in subset)
                                                {
                                                    if (block.LastWriteAccessTime > max)
                                                    {
                                                        max = block.LastWriteAccessTime;
                                                    }
                                                }
                                                // The form value[c]: @time contains both [ and ]:,
                                                // which GetSubsetParameters uses to pick channel
                                                // entries.
                                                stringValues.Add(propertyValue + "[" + subsetBounds.StartC + "]: @" + max);
                                                subsetBounds.StartC++;
                                            }
                                        }
                                        else if (channelIndex < subblocksFromPropertyValue.Bounds.SizeC)
                                        {
                                            subsetBounds.StartC = channelIndex;
                                            ImageSubBlockCollection subset = subblocksFromPropertyValue.GetSubset(subsetBounds);
                                            foreach (ImageSubBlock block in subset)
                                            {
                                                if (block.LastWriteAccessTime > max)
                                                {
                                                    max = block.LastWriteAccessTime;
                                                }
                                            }

                                            stringValues.Add(propertyValue + "[" + subsetBounds.StartC + "]: @" + max);
                                        }
                                    }
                                    else if (propertyValue is ImageSubBlock)
                                    {
                                        max = (propertyValue as ImageSubBlock).LastWriteAccessTime;
                                        // A single sub block gives one entry labeled with the
                                        // requested index, even when it is -1.
                                        stringValues.Add(propertyValue + "[" + channelIndex + "]: @" + max);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            stringValues.Sort();

            return stringValues;
        }

        /// <summary>
        /// On completing function compares the final values with the previous ones
        /// </summary>
        /// <param name="e">Function transfer handler</param>
        protected sealed override void OnCompleted(FunctionCompletedEventArgs e)
        {
            try
            {
                // Only successful, uncancelled runs record a new parameter set, and only when
                // something changed.
                if (this.useDirtyHandling && !e.Cancelled && e.Error == null)
                {
                    if (this.AreAnyParametersModified())
                    {
                        this.lastSuccessfulParameterSet = this.GetParameterValues();
                    }
                }
            }
            finally
            {
                // The base completion runs even when reading parameters throws.
                base.OnCompleted(e);
            }
        }

        /// <summary>
        /// Determines whether the sub set parameter has been modified.
        /// </summary>
        /// <param name="channelIndex">Index of the channel.</param>
        /// <returns>
        /// <c>true</c> if parameters applying to the subset bounds were modified since the last execution; otherwise, <c>false</c> .
        /// </returns>
        protected bool AreAnySubsetParametersModified(int channelIndex)
        {
            // Compares only entries for this channel plus non-image entries; without dirty
            // handling or a stored set the subset counts as modified.
            if (this.useDirtyHandling && this.lastSuccessfulParameterSet != null)
            {
                string[] parametersLast = GetSubsetParameters(this.lastSuccessfulParameterSet, channelIndex).ToArray();
                if (parametersLast.Length == 0)
                {
                    // An empty filtered set counts as modified, so a subset is never skipped
                    // without evidence.
                    return true;
                }

                // Example: stored Gain[0]: 1, Gain[1]: 2 and Mode: A, read for channel 1, compare
                // Gain[1]: 2 and Mode: A.
                string[] parametersCurrent = GetSubsetParameters(this.GetParameterValues(), channelIndex).ToArray();
                return !CompareParameterValues(parametersLast, parametersCurrent);
            }

            return true;
        }

        private static List<string> GetSubsetParameters(string[] parameterSet, int channelIndex)
        {
            if (parameterSet == null)
            {
                return null;
            }

            var nonMultiParameterSet = new List<string>();
            var multiChannelSet = new List<string>();
            foreach (string parameter in parameterSet)
            {
                // Entries holding [ and ]: are per-channel; plain entries with @ are whole-image
                // write times and are left out.
                var containsIndices = parameter.Contains("[") && parameter.Contains("]:");
                if (containsIndices)
                {
                    // For -1 any ]: matches, so every channel's entries are kept.
                    string indexToCheck = channelIndex >= 0 ? "[" + channelIndex + "]:" : "]:";
                    if (parameter.Contains(indexToCheck))
                    {
                        multiChannelSet.Add(parameter);
                    }
                }
                else if (!parameter.Contains("@"))
                {
                    nonMultiParameterSet.Add(parameter);
                }
            }

            // Non-channel entries join the channel entries and are sorted the same way, so both
            // sides compare in order.
            nonMultiParameterSet.ForEach(x => multiChannelSet.Add(x));
            multiChannelSet.Sort();

            return multiChannelSet;
        }

        /// <summary>
        /// Gets the multi channel parameter values.
        /// </summary>
        /// <param name="channelIndex">Index of the channel.</param>
        /// <param name="functionPropertyInfo">The function property information.</param>
        /// <returns>The multi channel parameter values.</returns>
        private List<string> GetMultiChannelParameterValues(int channelIndex, PropertyInfo functionPropertyInfo)
        {
            List<string> parameterValues = new List<string>();
            if (this.Metadata.ContainsKey(functionPropertyInfo.Name))
            {
                // Values stored in metadata are read directly by channel; null values are left out
                // when all channels are listed.
                MultiChannelValueDictionary values = MultiChannelHelpers.GetMultiChannelValues(this.Metadata, functionPropertyInfo.Name);
                if (channelIndex < 0)
                {
                    for (int index = 0; index < values.Count; index++)
                    {
                        object value = values[index];
                        if (value != null)
                        {
                            parameterValues.Add(functionPropertyInfo.Name + "[" + index + "]: " + value);
                        }
                    }
                }
                else if (channelIndex < values.Count)
                {
                    parameterValues.Add(functionPropertyInfo.Name + "[" + channelIndex + "]: " + values[channelIndex]);
                }
            }
            else
            {
                ImageProcessingFunction function = this;
                if (function != null)
                {
                    // Without metadata, the property is read once per channel by moving
                    // MultiChannelParameterIndex and restoring it afterwards.
                    int currentSubfunctionParameterIndex = function.MultiChannelParameterIndex;
                    if (channelIndex < 0)
                    {
                        for (int index = 0; index < function.MultiChannelCount; index++)
                        {
                            // Each change of the index raises ChannelIndexChanged, and while the
                            // index is locked the setter ignores the change.
                            function.MultiChannelParameterIndex = index;
                            object value = functionPropertyInfo.GetValue(this, null);
                            if (value != null)
                            {
                                parameterValues.Add(functionPropertyInfo.Name + "[" + index + "]: " + value);
                            }
                        }
                    }
                    else if (channelIndex < function.MultiChannelCount)
                    {
                        function.MultiChannelParameterIndex = channelIndex;
                        object value = functionPropertyInfo.GetValue(this, null);
                        if (value != null)
                        {
                            parameterValues.Add(functionPropertyInfo.Name + "[" + channelIndex + "]: " + value);
                        }
                    }

                    // Restores the caller's channel index, which raises the event again if it
                    // differs.
                    function.MultiChannelParameterIndex = currentSubfunctionParameterIndex;
                }
            }

            return parameterValues;
        }

        #endregion

        #region protected utility methods

        /// <summary>
        /// Find valid image accessor.
        /// </summary>
        /// <param name="inputImageAccessors">input image accessors.</param>
        /// <param name="outputImageAccessors">output image accessors.</param>
        /// <returns>valid image accessor.</returns>
        public static ImageAccessor FindValidImageAccessor(ImageAccessor[] inputImageAccessors, ImageAccessor[] outputImageAccessors)
        {
            // The first non-null input wins, then the first non-null output; null when every slot
            // is empty.
            for (int index = 0; inputImageAccessors != null && index < inputImageAccessors.Length; index++)
            {
                if (inputImageAccessors[index] != null)
                {
                    return inputImageAccessors[index];
                }
            }

            for (int index = 0; outputImageAccessors != null && index < outputImageAccessors.Length; index++)
            {
                if (outputImageAccessors[index] != null)
                {
                    return outputImageAccessors[index];
                }
            }

            return null;
        }

        /// <summary>
        /// Clones the acquisition metadata.
        /// </summary>
        /// <param name="referenceImageDocument">The reference image document.</param>
        /// <param name="outputImageDocument">The output image document.</param>
        public static void CloneAcquisitionMetadata(ImageDocument referenceImageDocument, ImageDocument outputImageDocument)
        {
            // The output gets a clone of the reference metadata, then only attachments in the two
            // listed formats are cloned over.
            outputImageDocument.SetMetadata(referenceImageDocument.Metadata.Clone(true));
            for (int index = 0; index < referenceImageDocument.Attachments.Count; index++)
            {
                BinaryData binaryData = referenceImageDocument.Attachments[index];
                switch (binaryData.DataFormat)
                {
                    case "CZTIMS":
                    case "CZEVL":
                        // Added to the output or replacing an existing attachment there.
                        outputImageDocument.Attachments.AddOrReplace(binaryData.Clone());
                        break;
                    default:
                        break;
                }
            }
        }
        #endregion

        #region protected helper methods


        /// <summary>
        /// Gets the specified object as an image accessor.
        /// </summary>
        /// <param name="obj">The specified object.</param>
        /// <returns>The image accessor.</returns>
        protected static ImageAccessor GetObjectAsImageAccessor(object obj)
        {
            // Accessors are returned as they are; other image kinds get a new accessor.
            ImageAccessor imageAccessor = obj as ImageAccessor;
            if (imageAccessor != null)
            {
                return imageAccessor;
            }

            ImageSubBlock imageSubBlock = obj as ImageSubBlock;
            if (imageSubBlock != null)
            {
                return new ImageAccessor(imageSubBlock);
            }

            ImageSubBlockCollection imageSubBlockCollection = obj as ImageSubBlockCollection;
            if (imageSubBlockCollection != null)
            {
                // A collection is accessed with the bounds of its first sub block.
                return new ImageAccessor(imageSubBlockCollection, imageSubBlockCollection[0].Bounds);
            }

            ImageDocument imageDocument = obj as ImageDocument;
            if (imageDocument != null)
            {
                return imageDocument.CreateAccessor();
            }

            // Any other object gives null, which leaves that slot empty.
            return null;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Gets the data as image accessors.
        /// </summary>
        /// <param name="obj">The object we need an image accessor for.</param>
        /// <returns>Array of image accessors.</returns>
        private static ImageAccessor[] GetDataAsImageAccessors(object obj)
        {
            // Works on any IList<IImage>, so both the observable collections and the in-place
            // IImage array can be passed.
            var images = obj as IList<IImage>;
            if (images == null || !images.Any())
            {
                return null;
            }

            ImageAccessor[] imageAccessorArray = new ImageAccessor[images.Count];
            for (int index = 0; index < images.Count; index++)
            {
                if (images[index] != null)
                {
                    imageAccessorArray[index] = GetObjectAsImageAccessor(images[index]);
                }
            }

            // A list with only null entries gives null, the same as an empty one.
            if (!images.All(o => o == null))
            {
                return imageAccessorArray;
            }

            return null;
        }

        /// <summary>
        /// Gets the data as an image accessor array.
        /// </summary>
        /// <param name="images">The image list.</param>
        /// <returns>The image accessor.</returns>
        private static ImageAccessor[] GetDataAsImageAccessorArray(IList<IImage> images)
        {
            // Keeps only accessor entries in order and compacts them, so indexes can differ from
            // the source list.
            ImageAccessor[] imageAccessorArray = images.OfType<ImageAccessor>().ToArray();
            return imageAccessorArray.Length == 0 ? null : imageAccessorArray;
        }

        /// <summary>
        /// Gets the data as an image sub block array.
        /// </summary>
        /// <param name="imageblocks">The image block list.</param>
        /// <returns>The image sub block array.</returns>
        private static ImageSubBlock[] GetDataAsImageSubBlockArray(IList<IImage> imageblocks)
        {
            // The same compaction for sub blocks; no sub block at all gives null.
            ImageSubBlock[] imageSubBlockArray = imageblocks.OfType<ImageSubBlock>().ToArray();

            return imageSubBlockArray.Length == 0 ? null : imageSubBlockArray;
        }

        /// <summary>
        /// Gets the data as an image sub block collection array.
        /// </summary>
        /// <param name="imagessubblocks">The image sub block list.</param>
        /// <returns>The image sub block collection array.</returns>
        private static ImageSubBlockCollection[] GetDataAsImageSubBlockCollectionArray(IList<IImage> imagessubblocks)
        {
            if (imagessubblocks.Count == 0)
            {
                return null;
            }

            // All or nothing: any entry that is not a collection, including null, makes the result
            // null.
            ImageSubBlockCollection[] imageSubBlockCollectionArray = new ImageSubBlockCollection[imagessubblocks.Count];
            for (int index = 0; index < imagessubblocks.Count; index++)
            {
                imageSubBlockCollectionArray[index] = imagessubblocks[index] as ImageSubBlockCollection;
                if (imageSubBlockCollectionArray[index] == null)
                {
                    return null;
                }
            }

            return imageSubBlockCollectionArray;
        }

        /// <summary>
        /// Gets the min count of an image accessor in a collection of collections.
        /// </summary>
        /// <param name="imageAccessorCollections">The collection of collections.</param>
        /// <returns>The min count of image accessors in the collection.</returns>
        private static int GetMinImageAccessorCount(ImageAccessorCollection[] imageAccessorCollections)
        {
            // Null collections are ignored; with none at all the result is 0. Counts 3 and 5 give
            // 3.
            int minCount = int.MaxValue;

            if (imageAccessorCollections != null)
            {
                for (int index = 0; index < imageAccessorCollections.Length; index++)
                {
                    if (imageAccessorCollections[index] != null)
                    {
                        minCount = Math.Min(minCount, imageAccessorCollections[index].Count);
                    }
                }
            }

            if (minCount == int.MaxValue)
            {
                minCount = 0;
            }

            return minCount;
        }

        /// <summary>
        /// Gets the max count of an image accessor in a collection of collections.
        /// </summary>
        /// <param name="imageAccessorCollections">The collection of collections.</param>
        /// <returns>The max count of image accessors in the collection.</returns>
        private static int GetMaxImageAccessorCount(ImageAccessorCollection[] imageAccessorCollections)
        {
            // Same walk taking the maximum; counts 3 and 5 give 5, and no collection gives 0.
            int maxCount = int.MinValue;

            if (imageAccessorCollections != null)
            {
                for (int index = 0; index < imageAccessorCollections.Length; index++)
                {
                    if (imageAccessorCollections[index] != null)
                    {
                        maxCount = Math.Max(maxCount, imageAccessorCollections[index].Count);
                    }
                }
            }

            if (maxCount == int.MinValue)
            {
                maxCount = 0;
            }

            return maxCount;
        }

        /// <summary>
        /// Sets a property value (either directly or through <see cref="ImageProcessingFunction.MultiChannelParameterIndex"/>).
        /// </summary>
        /// <param name="value">The value to set.</param>
        /// <param name="function">The function to work on.</param>
        /// <param name="functionPropertyInfo">The function property info.</param>
        /// <param name="channelIndex">Index of the channel.</param>
        private static void SetPropertyValue(object value, ImageProcessingFunction function, PropertyInfo functionPropertyInfo, int channelIndex)
        {
            // -1 goes through the property setter; a channel index writes the per-channel store
            // directly, with no PropertyChanged.
            if (channelIndex < 0)
            {
                functionPropertyInfo.SetValue(function, value, null);
                return;
            }

            MultiChannelHelpers.SetMultiChannelValue(value, channelIndex, function.Metadata, functionPropertyInfo.Name);
        }

        #region Persistence

        /// <summary>
        /// Gets an element value.
        /// </summary>
        /// <param name="st">The root storage.</param>
        /// <param name="function">The function.</param>
        /// <param name="functionPropertyInfo">The function property info.</param>
        /// <param name="channelIndex">Index of the channel.</param>
        private static void GetElementValue(IXStorage st, ImageProcessingFunction function, PropertyInfo functionPropertyInfo, int channelIndex = -1)
        {
            // A missing element leaves the property untouched.
            if (st.GetElement(functionPropertyInfo.Name) == null)
            {
                return;
            }

            string key = functionPropertyInfo.Name;
            Type functionType = function.GetType();

            // Enums, Rect and FileInfo parse from a string with an empty default; the other types
            // use the property's current getter value as default.
            if (functionPropertyInfo.PropertyType.IsEnum)
            {
                var enumValue = PropertyConverter.GetEnumFromString(
                    st.GetElementValue(key, string.Empty),
                    functionPropertyInfo.PropertyType);

                SetPropertyValue(enumValue, function, functionPropertyInfo, channelIndex);
            }
            else
            {
                if (functionPropertyInfo.PropertyType == typeof(string))
                {
                    // For per-channel loads that default is the getter's value for the current
                    // channel, not for the channel being loaded.
                    var stringValue = st.GetElementValue(key, (string)functionPropertyInfo.GetValue(function, null));

                    SetPropertyValue(stringValue, function, functionPropertyInfo, channelIndex);
                }
                else
                {
                    if (functionPropertyInfo.PropertyType == typeof(bool))
                    {
                        bool boolValue = st.GetElementValue(key, (bool)functionPropertyInfo.GetValue(function, null));

                        SetPropertyValue(boolValue, function, functionPropertyInfo, channelIndex);
                    }
                    else
                    {
                        if (functionPropertyInfo.PropertyType == typeof(int))
                        {
                            var intValue = st.GetElementValue(key, (int)functionPropertyInfo.GetValue(function, null));

                            SetPropertyValue(intValue, function, functionPropertyInfo, channelIndex);
                        }
                        else
                        {
                            if (functionPropertyInfo.PropertyType == typeof(long))
                            {
                                var longValue = st.GetElementValue(key, (long)functionPropertyInfo.GetValue(function, null));

                                SetPropertyValue(longValue, function, functionPropertyInfo, channelIndex);
                            }
                            else
                            {
                                if (functionPropertyInfo.PropertyType == typeof(double))
                                {
                                    var doubleValue = st.GetElementValue(key, (double)functionPropertyInfo.GetValue(function, null));

                                    SetPropertyValue(doubleValue, function, functionPropertyInfo, channelIndex);
                                }
                                else
                                {
                                    if (functionPropertyInfo.PropertyType == typeof(float))
                                    {
                                        float floatValue = (float)functionPropertyInfo.GetValue(function, null);
                                        // Floats are read as double and narrowed back, matching
                                        // how AddElementValue writes them.
                                        var doubleValue = st.GetElementValue(key, (double)floatValue);

                                        SetPropertyValue((float)doubleValue, function, functionPropertyInfo, channelIndex);
                                    }
                                    else
                                    {
                                        if (functionPropertyInfo.PropertyType == typeof(Rect))
                                        {
                                            var rectValue = PropertyConverter.GetRectFromString(
                                                st.GetElementValue(key, string.Empty),
                                                default(Rect));

                                            SetPropertyValue(rectValue, function, functionPropertyInfo, channelIndex);
                                        }
                                        else
                                        {
                                            if (functionPropertyInfo.PropertyType == typeof(FileInfo))
                                            {
                                                var fileInfoValue = PropertyConverter.GetFileInfoFromString(
                                                    st.GetElementValue(key, string.Empty));

                                                SetPropertyValue(fileInfoValue, function, functionPropertyInfo, channelIndex);
                                            }
                                            else
                                            {
                                                if (functionPropertyInfo.PropertyType.GetInterfaces().Contains(typeof(IXPersistable)))
                                                {
                                                    // saves type information in addition to IXPersistable data.
                                                    IXPersistable member = null;
                                                    IXStorage storage = st.GetElement(key);
                                                    if (storage != null && !storage.IsEmpty)
                                                    {
                                                        // The type attributes written by AddElementValue let
                                                        // a derived type be recreated instead of reusing the
                                                        // current value.
                                                        var asmName = storage.GetAttributeValue("AsmName", string.Empty);
                                                        var typeName = storage.GetAttributeValue("TypeName", string.Empty);

                                                        // Both attributes empty means no type information,
                                                        // so the current value is used.
                                                        if (!string.IsNullOrWhiteSpace(asmName + typeName))
                                                        {
                                                            try
                                                            {
                                                                string qualifiedName = string.IsNullOrEmpty(asmName) ? typeName : Assembly.CreateQualifiedName(asmName, typeName);
                                                                // With throwOnError false an unknown name gives null
                                                                // instead of an exception.
                                                                Type memberType = Type.GetType(qualifiedName, false);
                                                                // The recreated type must fit the property and be
                                                                // IXPersistable; otherwise the current value is
                                                                // used.
                                                                if (memberType != null &&
                                                                    functionPropertyInfo.PropertyType.IsAssignableFrom(memberType) &&
                                                                    typeof(IXPersistable).IsAssignableFrom(memberType))
                                                                {
                                                                    member = (IXPersistable)Activator.CreateInstance(memberType);
                                                                }
                                                            }
                                                            catch
                                                            {
                                                            }
                                                        }
                                                    }

                                                    if (member == null)
                                                    {
                                                        member = (IXPersistable)functionPropertyInfo.GetValue(function, null);
                                                    }

                                                    // With no value and no recreated type the member
                                                    // stays null, and null is then set on the property.
                                                    if (member != null)
                                                    {
                                                        member.LoadFromXml(storage);
                                                    }

                                                    SetPropertyValue(member, function, functionPropertyInfo, channelIndex);
                                                }
                                                else
                                                {
                                                    string message = "Please provide custom IXPersistable interface in function " + functionType.Name + " because type " + functionPropertyInfo.PropertyType.ToString() + " is not generically supported.";
                                                    // An unsupported type shows a message box instead of
                                                    // throwing, and loading continues with the next
                                                    // property.
                                                    ExtendedMessageBox.Show(message);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds an element value.
        /// </summary>
        /// <param name="st">The parent storage.</param>
        /// <param name="function">The processing function.</param>
        /// <param name="functionPropertyInfo">The function property info.</param>
        /// <param name="channelIndex">Index of the channel.</param>
        private static void AddElementValue(IXStorage st, ImageProcessingFunction function, PropertyInfo functionPropertyInfo, int channelIndex = -1)
        {
            string key = functionPropertyInfo.Name;
            // Per-channel saves read the stored channel value from metadata; -1 reads through the
            // property getter.
            object member = channelIndex >= 0 ? MultiChannelHelpers.GetMultiChannelValue(channelIndex, function.Metadata, key) : functionPropertyInfo.GetValue(function, null);

            Type functionType = function.GetType();
            Type functionPropertyType = functionPropertyInfo.PropertyType;
            if (functionPropertyType.IsEnum)
            {
                // Enums and numbers are written as invariant strings, so the storage reads the
                // same in any culture.
                st.AddElementValue(key, PropertyConverter.GetInvariantStringFromEnum(functionPropertyType, member));
            }
            else
            {
                if (functionPropertyType == typeof(string))
                {
                    st.AddElementValue(key, member);
                }
                else
                {
                    if (functionPropertyType == typeof(bool))
                    {
                        st.AddElementValue(key, PropertyConverter.GetInvariantStringFromBoolean((bool)member));
                    }
                    else
                    {
                        if (functionPropertyType == typeof(int))
                        {
                            st.AddElementValue(key, PropertyConverter.GetInvariantStringFromInt32((int)member));
                        }
                        else
                        {
                            if (functionPropertyType == typeof(long))
                            {
                                st.AddElementValue(key, PropertyConverter.GetInvariantStringFromInt64((long)member));
                            }
                            else
                            {
                                if (functionPropertyType == typeof(double))
                                {
                                    st.AddElementValue(key, PropertyConverter.GetInvariantStringFromDouble((double)member));
                                }
                                else
                                {
                                    if (functionPropertyType == typeof(float))
                                    {
                                        float floatValue = (float)member;
                                        // Floats are widened to double before writing;
                                        // GetElementValue narrows them back.
                                        st.AddElementValue(key, PropertyConverter.GetInvariantStringFromDouble(floatValue));
                                    }
                                    else
                                    {
                                        if (functionPropertyType == typeof(Rect))
                                        {
                                            st.AddElementValue(key, PropertyConverter.GetInvariantStringFromRect((Rect)member));
                                        }
                                        else
                                        {
                                            if (functionPropertyType == typeof(FileInfo))
                                            {
                                                st.AddElementValue(key, PropertyConverter.GetInvariantStringFromFileInfo((FileInfo)member));
                                            }
                                            else
                                            {
                                                // Writes the full assembly and type names as
                                                // attributes so loading can recreate a derived type.
                                                if (functionPropertyType.GetInterfaces().Contains(typeof(IXPersistable)))
                                                {
                                                    IXPersistable pMember = (IXPersistable)member;

                                                    // A null member writes no element, so loading later
                                                    // leaves that property unchanged.
                                                    if (pMember != null)
                                                    {
                                                        IXStorage elementStorage = st.AddElement(key);
                                                        elementStorage.SetAttributeValue("AsmName", pMember.GetType().Assembly.FullName);
                                                        elementStorage.SetAttributeValue("TypeName", pMember.GetType().FullName);
                                                        pMember.SaveToXml(elementStorage);
                                                    }
                                                }
                                                else
                                                {
                                                    string message = "Please provide a custom override of IXPersistable called methods Load/SafeFromXMLCore in function " + functionType.Name + " because type " + functionPropertyType.ToString() + " is not generically supported.";
                                                    // Unsupported types are reported with a message box
                                                    // and nothing is written for them.
                                                    ExtendedMessageBox.Show(message);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #endregion
    }
}

/*
 * Builds a two-channel colocalization scatter plot: every pixel adds to the output at the position
 * given by its horizontal-channel and vertical-channel intensities. The output is a fixed 512 by
 * 512 image with the plot drawn inside a frame. PreExecuteOverride reads the selection mask and
 * refreshes the per-plane maximum caches. ExecuteImageAccessor3d settles the axis scales, runs
 * Execute2d over the two channel planes and merges their results into a shared Gray32Float
 * accumulator under a lock. It then scales that accumulator into the output. PostExecuteOverride
 * draws or updates the named frame, tick, label and frequency graphics, and the nested
 * ScatterRegions maps selected plot areas back through the same frame and scales.
 */
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.Primitives;
using CyriTix.View;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// This image processing function takes two arbitrary input images as its input and creates a histogram matrix.
    /// </summary>
    [FunctionAttribute("ScatterPlot", "Creates the scatterplot")]
    public partial class ScatterPlot : MultiDimensionalIPFunction1In1Out
    {
        #region private member
        /// <summary>
        /// Created on first read of ScatterRegion; PreExecuteOverride and PostExecuteOverride only
        /// reach it once it exists.
        /// </summary>
        private ScatterRegions scatterRegions;
        /// <summary>
        /// Guards the merge of each Execute2d result into freqAccumulator and maximumFrequency.
        /// </summary>
        private object lockObject = new object();
        private int scaleHorizontal;
        private int scaleVertical;
        private int indexHorizontal;
        /// <summary>
        /// Channel index in use when the horizontal cache was last filled; CacheAutoScalingValues
        /// compares it with indexHorizontal to drop stale cached maxima.
        /// </summary>
        private int lastIndexHorizontal;
        private int indexVertical;
        private int lastIndexVertical;
        private PixelType outputResolution;
        /// <summary>
        /// One instance backs both IndexHorizontal and IndexVertical, so both properties always
        /// offer the same channel choices.
        /// </summary>
        private MetadataListItemCollection list; // dynamic created list
        /// <summary>
        /// Rebuilt by UpdateAutoScalingDimensionMetadata whenever the input's Z or T extent may
        /// have changed.
        /// </summary>
        private MetadataListItemCollection listScale; // dynamic created list
        /// <summary>
        /// Side length of the square output image in pixels; Frame and all label positions are
        /// derived from it.
        /// </summary>
        private int scatterPlotSize;

        /// <summary>
        /// Float sum image of output size, allocated in InitializeOutputImageDocumentOverride and
        /// cleared at the start of each ExecuteImageAccessor3d.
        /// </summary>
        private Image2d freqAccumulator;
        /// <summary>
        /// Largest value returned by Accumulate during one ExecuteImageAccessor3d call;
        /// float.MinValue means no Execute2d call has merged yet.
        /// </summary>
        private float maximumFrequency;

        /// <summary>
        /// Effective scales from the last ExecuteImageAccessor3d; GetPrimitive, the tick labels and
        /// ScatterRegions use them whenever the configured scale is negative.
        /// </summary>
        private int autoScaleHorizontal;
        private int autoScaleVertical;

        /// <summary>
        /// Plot area inside the output image, in output pixel coordinates.
        /// </summary>
        private Int32Rect frame;
        private bool isLsmCompatible;
        /// <summary>
        /// True once CacheAutoScalingValues has scanned every plane of the current horizontal
        /// channel; cleared by ResetScaleCache or by a change of channel index.
        /// </summary>
        private bool isHorizontalCached;
        private bool isVerticalCached;
        /// <summary>
        /// Selection graphics read from the input in PreExecuteOverride; a non-empty collection
        /// limits the plot to the selected pixels.
        /// </summary>
        private GraphicElementCollection selectionMask;
        /// <summary>
        /// Per (Z, T) maximum of the chosen channel, sized SizeZ by SizeT; an entry of 0 means it
        /// has not been computed yet.
        /// </summary>
        private int[,] scaleHorizontalArray = null;
        private int[,] scaleVerticalArray = null;
        private ScatterPlotAutoScalingMode autoScalingDimension;
        /// <summary>
        /// Set by OnInputChanged and cleared at the end of UpdateMetadata, so channel indices are
        /// reset only once per new input.
        /// </summary>
        private bool inputChanged;
        /// <summary>
        /// Value of Dimension3rd when the index metadata was last built; a difference makes
        /// UpdateMetadata rebuild it.
        /// </summary>
        private ThirdProcessingDimension lastDim3rd;

        #endregion private member

        #region ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="ScatterPlot"/> class.
        /// </summary>
        public ScatterPlot()
        {
            // The output is a fixed-size plot, not a subset of the input, so the core loop is not
            // limited to intersected bounds.
            RunCoreLoopOnIntersectedBounds = false;

            list = new MetadataListItemCollection();
            listScale = new MetadataListItemCollection();

            // Each pair is a value and its label; -1 ("Auto") is the default, and any negative
            // scale selects automatic scaling.
            this.Metadata.Add(new ImageProcessingFunctionPropertyMetadata("ScaleHorizontal",
                                                                          new MetadataListItemCollection(new object[] { -1, "Auto", 256, "256", 1024, "1024", 4096, "4096", 16384, "16384", 65535, "65535" }), -1));
            this.Metadata.Add(new ImageProcessingFunctionPropertyMetadata("ScaleVertical",
                                                                          new MetadataListItemCollection(new object[] { -1, "Auto", 256, "256", 1024, "1024", 4096, "4096", 16384, "16384", 65535, "65535" }), -1));
            this.Metadata.Add(new ImageProcessingFunctionPropertyMetadata("IndexHorizontal", list));
            this.Metadata.Add(new ImageProcessingFunctionPropertyMetadata("IndexVertical", list));
            MetadataListItemCollection outputResolutionChoice = new MetadataListItemCollection(new object[]
            {
                PixelType.Gray8, "@PixelType_Gray8|Gray8"
                , PixelType.Gray32Float, "@PixelType_Gray32Float|Gray32Float"
            });
            
            // Gray8 is the default (it stood as an unpaired last item of the list)
            this.Metadata.Add(new FunctionPropertyMetadata("OutputResolution", outputResolutionChoice, PixelType.Gray8));
            // true means "LSM Compatible", which also fixes the right-hand frequency label to 255
            // in PostExecuteOverride.
            this.Metadata.Add(new FunctionPropertyMetadata("Normalization", new MetadataListItemCollection(new object[] { true, "LSM Compatible", false, "Auto" }), true));

            this.Metadata.Add(new ImageProcessingFunctionPropertyMetadata("AutoScalingDimension"));
            // Default mode is per-plane (2D) scaling; the other modes are offered only once
            // UpdateAutoScalingDimensionMetadata sees a Z or T extent above 1.
            Metadata["AutoScalingDimension"].DefaultValue = ScatterPlotAutoScalingMode._2D;
            autoScalingDimension = Metadata["AutoScalingDimension"].GetDefaultValue<ScatterPlotAutoScalingMode>();

            ScaleHorizontal = Metadata["ScaleHorizontal"].GetDefaultValue<int>();
            ScaleVertical = Metadata["ScaleVertical"].GetDefaultValue<int>();

            Metadata["Dimension3rd"].Text = "Colocalization Dimension";
            Metadata["Dimension3rd"].DefaultValue = ThirdProcessingDimension.C;

            // With 512 the frame is (51, 5, 409, 409): 51.2, 5.12 and 409.6 are truncated by the
            // int casts, so the plot ends at x 460 and y 414.
            scatterPlotSize = 512;
            Frame = new Int32Rect((int) (scatterPlotSize*0.1),
                                  (int) (scatterPlotSize*0.01),
                                  (int) (scatterPlotSize*0.8), (int) (scatterPlotSize*0.8));
        }

        #endregion ctor

        #region System.ImageProcessing.IPFunction Properties

        /// <summary>
        /// Gets or sets the index of the horizontal channel.
        /// </summary>
        /// <value>The horizontal index.</value>
        [FunctionPropertyAttribute()]
        public int IndexHorizontal
        {
            get => indexHorizontal;
            set => indexHorizontal = value;
        }

        /// <summary>
        /// Gets or sets the index of the vertical channel.
        /// </summary>
        /// <value>The vertical index.</value>
        [FunctionPropertyAttribute()]
        public int IndexVertical
        {
            get => indexVertical;
            set => indexVertical = value;
        }

        /// <summary>
        /// Gets or sets the horizontal scale; a negative value means automatic scaling.
        /// </summary>
        /// <value>The horizontal scale.</value>
        [FunctionPropertyAttribute()]
        public int ScaleHorizontal
        {
            get => scaleHorizontal;
            set => scaleHorizontal = value;
        }

        /// <summary>
        /// Gets or sets the vertical scale; a negative value means automatic scaling.
        /// </summary>
        /// <value>The vertical scale.</value>
        [FunctionPropertyAttribute()]
        public int ScaleVertical
        {
            get => scaleVertical;
            set => scaleVertical = value;
        }

        /// <summary>
        /// Gets or sets the resolution of the output image.
        /// <remarks>
        /// Note: You have to call the <see cref="IPFunctionBase.Execute"/> method to receive affect the results.
        /// </remarks>
        /// </summary>
        /// <value>The output resolution.</value>
        [FunctionPropertyAttribute()]
        public PixelType OutputResolution
        {
            get => outputResolution;
            set => outputResolution = value;
        }

        /// <summary>
        /// Gets or sets the normalization.
        /// <remarks>
        /// Note: You have to call the <see cref="IPFunctionBase.Execute"/> method to receive affect the results.
        /// </remarks>
        /// </summary>
        /// <value>The normalization.</value>
        [FunctionPropertyAttribute()]
        public bool Normalization
        {
            get => isLsmCompatible;
            set => isLsmCompatible = value;
        }

        /// <summary>
        /// Gets or sets the frame.
        /// </summary>
        /// <value>The frame.</value>
        public Int32Rect Frame
        {
            get => frame;
            set => frame = value;
        }

        /// <summary>
        /// Gets the automatic scale horizontal.
        /// </summary>
        /// <value>The automatic scale horizontal.</value>
        public int AutoScaleHorizontal => autoScaleHorizontal;

        /// <summary>
        /// Gets the automatic scale vertical.
        /// </summary>
        /// <value>The automatic scale vertical.</value>
        public int AutoScaleVertical => autoScaleVertical;

        /// <summary>
        /// Gets the scatter region.
        /// </summary>
        /// <value>The scatter region.</value>
        public ScatterRegions ScatterRegion
        {
            get
            {
                // Created lazily so the region container exists only when something asks for it;
                // PreExecuteOverride and PostExecuteOverride test the field for null instead of
                // using this property.
                if (scatterRegions == null)
                {
                    scatterRegions = new ScatterRegions(this);
                }
                return scatterRegions;
            }
        }

        /// <summary>
        /// Gets or sets the dimension where the autoscaling should be applied
        /// </summary>
        public ScatterPlotAutoScalingMode AutoScalingDimension
        {
            get => autoScalingDimension;
            set => autoScalingDimension = value;
        }

        #endregion System.ImageProcessing.IPFunction Properties

        /// <summary>
        /// Resets the autoscale boundaries cache
        /// </summary>
        public void ResetScaleCache()
        {
            // Requires a non-null Input; both arrays come back zero-filled, and 0 marks an entry
            // as not yet computed in ExecuteImageAccessor3d.
            var bounds = Input.Bounds;
            scaleHorizontalArray = new int[bounds.SizeZ, bounds.SizeT];
            scaleVerticalArray = new int[bounds.SizeZ, bounds.SizeT];
            isHorizontalCached = false;
            isVerticalCached = false;

            // The Z and T sizes that shape the cache also decide which autoscaling modes are
            // offered, so the list is rebuilt here.
            UpdateAutoScalingDimensionMetadata();
        }

        /// <summary>
        /// Updates the metadata.
        /// </summary>
        public override void UpdateMetadata()
        {
            base.UpdateMetadata();

            // A new multi-channel input always switches colocalization to work across channels,
            // overriding the previous Dimension3rd.
            if (inputChanged && Input != null && Input.Bounds.IsMultiChannel)
            {
                Dimension3rd = ThirdProcessingDimension.C;
            }

            // Index metadata and the default pair (0 horizontal, 1 vertical) are rebuilt only on a
            // new input or a changed third dimension, so user choices survive other metadata
            // updates.
            if (lastDim3rd != Dimension3rd || inputChanged)
            {
                // setup the metadata for the channels
                ColocHelper.SetDefaultIndexMetadata(Input, Dimension3rd, Metadata, list);
                this.IndexHorizontal = 0;
                this.IndexVertical = 1;

                lastDim3rd = Dimension3rd;
            }
            if (inputChanged)
            {
                UpdateAutoScalingDimensionMetadata();
            }
            // Cleared last so every block above sees the same input-changed state in this call.
            inputChanged = false;
        }

        /// <summary>
        /// Called when Input is changed.
        /// </summary>
        protected override void OnInputChanged()
        {
            base.OnInputChanged();
            if (Input != null)
            {
                // Set before UpdateMetadata so that call knows the input is new; ResetScaleCache
                // runs first so the scale-mode list matches the new bounds.
                inputChanged = true;

                ResetScaleCache();
                UpdateMetadata();
            }
        }

        /// <summary>
        /// Called before executing the ip function.
        /// </summary>
        protected override void PreExecuteOverride()
        {
            // Tiling is switched on before base.PreExecuteOverride runs, so the base setup sees
            // these settings.
            UseTiling = true;
            TileMode = Image2dTileMode.WithoutVectorImage;

            selectionMask = ColocHelper.GetSelectionMask(Input as ImageDocument);
            // Fills the Z/T maxima cache for the non-2D modes before execution; it returns at once
            // in 2D mode.
            CacheAutoScalingValues();

            base.PreExecuteOverride();

            // check the values for the channel indexes
            ColocHelper.CheckIndices(indexHorizontal, indexVertical, Input, ProcessingDimension, this);

            // If the input's Z or T extent no longer matches the cache dimensions, the cache is
            // dropped and refilled lazily during execution.
            if (Input.Bounds.SizeZ != scaleHorizontalArray.GetLength(0) ||
                Input.Bounds.SizeT != scaleHorizontalArray.GetLength(1))

            {
                ResetScaleCache();
            }
            // connect the scatterplot db with the output
            if (scatterRegions != null)
            {
                // Gives the region container an accessor on this run's output; the property setter
                // then recomputes the selected regions.
                scatterRegions.ScatterPlotImage = (Output as ImageDocument).CreateAccessor();
            }
        }

        /// <inheritdoc />
        protected override SubsetBounds GetIntersectingOutputBounds(SubsetBounds bounds)
        {
            // Returns null for every bounds; output pixels have no spatial relation to input
            // pixels, since every input pixel can land anywhere in the plot.
            return null;
        }

        /// <summary>
        /// Executes the <see cref="ImageAccessor"/> 3d generating one or more <see cref="ImageAccessor"/> 3d resultant objects.
        /// </summary>
        /// <param name="inputImageAccessor">The input image accessor.</param>
        /// <param name="outputImageAccessor">The output image accessor.</param>
        /// <remarks>This method supports ported code and should only be overridden in a derived class to gain compatibility with legacy code.</remarks>
        protected override void ExecuteImageAccessor3d(ImageAccessor inputImageAccessor, ImageAccessor outputImageAccessor)
        {
            // Channels are indexed below by channel number, so the split order is relied on to
            // follow the channel axis.
            var channels = inputImageAccessor.Split2d();

            var bounds = inputImageAccessor.Bounds;

            // Clip is called as (value, upper, lower): an index of 3 with 2 planes becomes 1, and a
            // negative index becomes 0.
            var nChn = IpMath.Clip(indexHorizontal, channels.Count - 1, 0);
            var cChn = IpMath.Clip(indexVertical, channels.Count - 1, 0);
            var nMax = scaleHorizontal;
            var cMax = scaleVertical;

            // Automatic scaling runs per axis; one axis can be automatic while the other keeps its
            // fixed scale.
            if (nMax < 0 || cMax < 0) // auto 
            {
                // The scan runs only when the requested index was inside the channel range, that
                // is, when clipping did not change it.
                if (nChn == indexHorizontal && nMax < 0)
                {
                    // test if the values already have been calculated
                    if (scaleHorizontalArray[bounds.StartZ, bounds.StartT] == 0)
                    {
                        // Starts at -1 and passes the running value as Clip's lower bound, so nMax
                        // ends as the largest block maximum, capped at 1000000. Blocks with maxima
                        // 800, 4000 and 1200 give 4000.
                        nMax = -1;
                        foreach (var s in channels[nChn].Split2dBySubBlocks(null, 1, 0.001))
                        {
                            var stats = s.Statistics();

                            var imgMax = stats.Maximum;
                            nMax = (int)IpMath.Clip(imgMax, 1000000.0, nMax);
                        }
                        // Stored per (StartZ, StartT) so later calls for the same plane reuse it;
                        // a plane whose maximum is 0 stores 0 and is scanned again next time.
                        scaleHorizontalArray[bounds.StartZ, bounds.StartT] = nMax;
                    }
                    else
                    {
                        nMax = scaleHorizontalArray[bounds.StartZ, bounds.StartT];
                    }
                }
                if (cChn == indexVertical && cMax < 0)
                {
                    // Same lazy per-plane maximum as the horizontal axis, kept in its own cache
                    // array.
                    if (scaleVerticalArray[bounds.StartZ, bounds.StartT] == 0)
                    {
                        cMax = -1;
                        foreach (var s in channels[cChn].Split2dBySubBlocks(null, 1, 0.001))
                        {
                            var imgMax = s.Statistics().Maximum;
                            cMax = (int)IpMath.Clip(imgMax, 1000000.0, cMax);
                        }
                        scaleVerticalArray[bounds.StartZ, bounds.StartT] = cMax;
                    }
                    else
                    {
                        cMax = scaleVerticalArray[bounds.StartZ, bounds.StartT];
                    }
                }
            }

            // In AllZ, AllT or AllZT mode on a stack or time series, the per-plane values are
            // replaced by the largest cached maximum across the chosen dimension. This keeps the
            // axes equal for all planes.
            if (UsesZTAutoscaling())
            {
                var nMaxVal = int.MinValue;
                var cMaxVal = int.MinValue;
                switch (autoScalingDimension)
                {
                    // Maximum over every Z at this plane's T: cached maxima 900, 2500 and 1800
                    // give 2500 for every plane of that time point.
                    case ScatterPlotAutoScalingMode.AllZ:
                        for (int z = 0; z < scaleHorizontalArray.GetLength(0); z++)
                        {
                            nMaxVal = System.Math.Max(nMaxVal, scaleHorizontalArray[z, bounds.StartT]);
                            cMaxVal = System.Math.Max(cMaxVal, scaleVerticalArray[z, bounds.StartT]);
                        }

                        nMax = nMaxVal;
                        cMax = cMaxVal;
                        break;
                    case ScatterPlotAutoScalingMode.AllT:
                        for (int t = 0; t < scaleHorizontalArray.GetLength(1); t++)
                        {
                            nMaxVal = System.Math.Max(nMaxVal, scaleHorizontalArray[bounds.StartZ, t]);
                            cMaxVal = System.Math.Max(cMaxVal, scaleVerticalArray[bounds.StartZ, t]);
                        }

                        nMax = nMaxVal;
                        cMax = cMaxVal;
                        break;
                    // Maximum over the whole Z by T cache, so every plane of the series shares one
                    // scale per axis.
                    case ScatterPlotAutoScalingMode.AllZT:
                        for (int z = 0; z < scaleHorizontalArray.GetLength(0); z++)
                        {
                            for (int t = 0; t < scaleHorizontalArray.GetLength(1); t++)
                            {
                                nMaxVal = System.Math.Max(nMaxVal, scaleHorizontalArray[z, t]);
                                cMaxVal = System.Math.Max(cMaxVal, scaleVerticalArray[z, t]);
                            }
                        }

                        nMax = nMaxVal;
                        cMax = cMaxVal;
                        break;
                }
            }

            // Published for GetPrimitive, the tick labels and ScatterRegions, which read these
            // when the configured scale is negative.
            autoScaleHorizontal = nMax;
            autoScaleVertical = cMax;

            // Reset before any Execute2d call, so the lock-guarded max in Execute2d tracks only
            // this plane's contributions.
            maximumFrequency = float.MinValue;
            freqAccumulator.Clear(0);

            var cDim = ProcessingDimension;
            // The two channel planes are handed to the 2D array path with Z as the processing
            // dimension; the caller's dimension is restored afterwards.
            ProcessingDimension = ImageDimension.Z;
            ImageAccessor maskedNChn = null;
            ImageAccessor maskedCChn = null;
            try
            {
                // With a selection present, both channels are masked with the same graphics, so
                // only pixels inside the selection reach the plot.
                if (selectionMask != null && selectionMask.Count > 0)
                {
                    Regions2dOperations.CreateRegionsFromGraphics(selectionMask);
                    maskedNChn = ColocHelper.MaskRegions(channels[nChn], selectionMask);
                    maskedCChn = ColocHelper.MaskRegions(channels[cChn], selectionMask);
                }
                else
                {
                    maskedNChn = channels[nChn];
                    maskedCChn = channels[cChn];
                }
                ExecuteImageAccessor2dArray(new[] { maskedNChn, maskedCChn }, null);
            }
            finally
            {
                // Only the masked copies made above are disposed; the plain split channel
                // accessors are left alone.
                if (maskedNChn != channels[nChn])
                {
                    maskedNChn?.Dispose();
                }
                if (maskedCChn != channels[cChn])
                {
                    maskedCChn?.Dispose();
                }
            }

            ProcessingDimension = cDim;

            // The accumulator data is locked while ScaleFrequency works on its raw buffer in
            // place, before the result is copied to the output.
            using (var lockedFreqAccumulator = new ImageDataLock(freqAccumulator))
            {
                ScatterPlot2d.ScaleFrequency(freqAccumulator.Data, frame, scatterPlotSize, maximumFrequency,
                                             outputImageAccessor.PixelType, isLsmCompatible);
            }

            // The scaled accumulator becomes the output plane; the output has the same size as the
            // accumulator, scatterPlotSize by scatterPlotSize.
            freqAccumulator.CopyPixelsTo(outputImageAccessor);
        }

        /// <summary>
        /// Executes the IP function.
        /// </summary>
        /// <param name="inputs2d">Inputs to the IP function.</param>
        /// <param name="outputs2d">Outputs to the IP function.</param>
        /// <param name="tileContext">Tile context (not used)</param>
        protected override void Execute2d(Image2d[] inputs2d, Image2d[] outputs2d, TileContext tileContext)
        {
            // Each call renders into its own zeroed image of accumulator size, so concurrent calls
            // never write into freqAccumulator directly.
            using (var tempScp = new Image2d(freqAccumulator.Width, freqAccumulator.Height, freqAccumulator.PixelType))
            {
                tempScp.Clear(0);
                // A fresh primitive per call picks up the current effective scales; ExecuteSite is
                // attached only for the duration of Execute.
                var scatter = GetPrimitive() as ScatterPlot2d;
                scatter.ExecuteSite = ExecuteSite;
                scatter.Execute(inputs2d, new[] {tempScp});
                scatter.ExecuteSite = null;

                // Merging and the running maximum update are one step under the lock, so no result
                // or maximum is lost when calls overlap.
                lock (lockObject)
                {
                    var newMax = Accumulate(tempScp);
                    if (newMax > maximumFrequency)
                        maximumFrequency = newMax;
                }
            }
        }

        /// <summary>
        /// Initializes the output <see cref="ImageDocument"/>.
        /// </summary>
        /// <param name="referenceImageDocument">The reference image document.</param>
        /// <param name="outputImageDocument">The output image document.</param>
        protected override void InitializeOutputImageDocumentOverride(ImageDocument referenceImageDocument, ImageDocument outputImageDocument)
        {
            // Cloned so the reference document's bounds stay untouched; with an ROI the bounds are
            // cut to it and shifted to start at its origin.
            var bounds = referenceImageDocument.Bounds.Clone();
            if (RoiBounds != null)
            {
                bounds.Intersect(RoiBounds);
                bounds.OffsetNegative(RoiBounds);
            }
            // The processing dimension collapses to one entry, and X and Y take the fixed plot
            // size, so each output plane is one 512 by 512 plot.
            bounds.SetSize(ProcessingDimension, 1);
            bounds.SizeX = bounds.SizeY = scatterPlotSize;

            outputImageDocument.Initialize(outputResolution, bounds);
            // Float accumulator of the same size, so per-call results can be summed without
            // clipping before final scaling.
            freqAccumulator = new Image2d(bounds.SizeX, bounds.SizeY, PixelType.Gray32Float);

            if (!outputImageDocument.Metadata.HasLayers)
            {
                outputImageDocument.Metadata.Layers.Add(new GraphicLayer());
            }

            outputImageDocument.Metadata.DisplaySetting = referenceImageDocument.Metadata.DisplaySetting.Clone();
            // The copied display settings drop the channel at position 1, leaving channel 0 to
            // show the plot with the palette named here.
            outputImageDocument.Metadata.DisplaySetting.Channels.RemoveAt(1);
            outputImageDocument.Metadata.DisplaySetting.Channels[0].ColorMode = ChannelColorModes.HueSaturationIntensity;
            outputImageDocument.Metadata.DisplaySetting.Channels[0].PaletteName = "Lsm";
            outputImageDocument.Metadata.DisplaySetting.Channels[0].IsSelected = true;
            outputImageDocument.Metadata.DisplaySetting.ResetDataMapping();
        }

        /// <summary>
        /// Gets the primitive implementing the core processing of this function.
        /// </summary>
        /// <returns>The primitive implementing the core processing of this function.</returns>
        protected override ImageProcessingPrimitive GetPrimitive()
        {
            // A negative configured scale falls back to the value computed in
            // ExecuteImageAccessor3d, so this must run after that method has set it.
            return new ScatterPlot2d
            {
                ScaleHorizontal = scaleHorizontal < 0 ? autoScaleHorizontal : scaleHorizontal,
                ScaleVertical = scaleVertical < 0 ? autoScaleVertical : scaleVertical,
                Frame = frame,
                ScatterPlotSize = scatterPlotSize,
                Normalization = isLsmCompatible
            };
        }

        #region IIPFunctionHelper Members

        /// <summary>
        /// PostExecute Override
        /// </summary>
        protected override void PostExecuteOverride()
        {
            // Splits each axis into 5 intervals; the loop below draws the 4 inner ticks, while the
            // frame edges themselves show the range ends.
            const int FrequencyAxisMarkingCount = 5;

            var inputImage = Input as ImageDocument;
            var outputImage = Output as ImageDocument;
            selectionMask = null;
            // Both documents must be ImageDocument instances; otherwise no graphics are drawn and
            // no channels are pruned.
            if (inputImage == null || outputImage == null)
                return;

            var xStart = frame.X;
            var yStart = frame.Y;
            var xEnd = xStart + frame.Width;
            var yEnd = yStart + frame.Height;

            var displaySetting = inputImage.Metadata.DisplaySetting;

            #region Metadata

            const string layerName = "Layer";
            // Graphics live in a layer found by name, so repeated executions update the same
            // elements instead of adding new ones.
            var layer = outputImage.Metadata.Layers.FindName(layerName);
            if (layer == null)
            {
                layer = new GraphicLayer(layerName);
                layer.Active = true;
                layer.Usage = "Internal";
                outputImage.Metadata.Layers.Add(layer);
            }

            var framePrimitive = GetRectangleGraphics(layer.Elements, "ScatterFrame");
            framePrimitive.SetRectangle(xStart, yStart, frame.Width, frame.Height);
            framePrimitive.IsProtected = true; // add the protected flag to prevent the delete key to remove THIS element.

            // Integer step over the frame width: 409 / 5 gives 81, so inner ticks fall at x 132,
            // 213, 294 and 375. The same step is reused vertically because the frame is square.
            var tickStep = frame.Width / FrequencyAxisMarkingCount;

            var p = new Point();

            var fontSize = 12;

            const double tickLength = 5;
            const double labelDistance = 10;

            // Division happens in int before conversion to float: an auto scale of 4096 gives a
            // step of 819, so labels read 819, 1638, 2457 and 3276.
            float scaleStepHorizontal = autoScaleHorizontal / FrequencyAxisMarkingCount;
            float scaleStepVertical = autoScaleVertical / FrequencyAxisMarkingCount;
            for (var i = 0; i < FrequencyAxisMarkingCount - 1; i++)
            {
                // Scale Values X
                p.X = xStart + (i + 1) * tickStep;
                p.Y = yEnd;

                // bottom ticks
                var tickbottom = GetLineGraphics(layer.Elements, "bottomTicks" + i);
                tickbottom.Init(new Point(p.X, p.Y - tickLength),
                                new Point(p.X, p.Y + tickLength));
                tickbottom.IsProtected = true;

                var tbBottom = GetTextBoxGraphics(layer.Elements, "bottomScale" + i);
                tbBottom.FontSize = fontSize;
                tbBottom.LineDrawStyle = LineDrawStyle.None;
                tbBottom.Text = ((int)(scaleStepHorizontal + i * scaleStepHorizontal)).ToString();
                tbBottom.HorizontalAlignment = HorizontalAlignment.Center;
                tbBottom.IsAnnotationVisible = true;
                tbBottom.SetRectangle(0, 0, 60, 25);
                // Centred 23 pixels below the frame's bottom edge: with yEnd 414 the labels sit at
                // y 437.
                tbBottom.MoveElementToNewCenter(p.X, p.Y + labelDistance + 13);
                tbBottom.IsProtected = true;

                // Top ticks mirror the bottom ones at the same x positions but carry no labels.
                p.Y = yStart;
                var ticktop = GetLineGraphics(layer.Elements, "topTicks" + i);
                ticktop.Init(new Point(p.X, p.Y - tickLength), new Point(p.X, p.Y + tickLength));
                ticktop.IsProtected = true;

                // Scale Values Y
                p.X = xStart;
                // Vertical ticks run upward from the bottom edge: with yEnd 414 and step 81 they
                // fall at y 333, 252, 171 and 90.
                p.Y = yEnd - (i + 1) * tickStep;

                // left ticks
                var tickLeft = GetLineGraphics(layer.Elements, "leftTicks" + i);
                tickLeft.Init(new Point(p.X - tickLength, p.Y),
                              new Point(p.X + tickLength, p.Y));
                tickLeft.IsProtected = true;

                var tbLeft = GetTextBoxGraphics(layer.Elements, "leftScale" + i);
                tbLeft.FontSize = fontSize;
                tbLeft.LineDrawStyle = LineDrawStyle.None;
                tbLeft.Text = ((int)(scaleStepVertical + i * scaleStepVertical)).ToString();
                tbLeft.HorizontalAlignment = HorizontalAlignment.Center;
                tbLeft.IsAnnotationVisible = true;
                tbLeft.SetRectangle(0, 0, 60, 25);
                // Centred 35 pixels left of the frame, so a 60-pixel-wide label ends just before
                // the tick.
                tbLeft.MoveElementToNewCenter(p.X - labelDistance - 25, p.Y);
                tbLeft.IsProtected = true;

                p.X = xEnd;
                var tickRight = GetLineGraphics(layer.Elements, "rightTicks" + i);
                tickRight.Init(new Point(p.X - tickLength, p.Y), new Point(p.X + tickLength, p.Y));
                tickRight.IsProtected = true;
            }

            // Name of Horizontal Axis
            var tbHChn = GetTextBoxGraphics(layer.Elements, "HorizontalChannel");
            // Channel names and colours come from the input display settings at the configured
            // indices, not the clipped ones.
            tbHChn.Text = displaySetting.Channels[indexHorizontal].Name;
            tbHChn.LineDrawStyle = LineDrawStyle.None;
            tbHChn.Foreground = new SolidColorBrush(displaySetting.Channels[indexHorizontal].Color);
            tbHChn.HorizontalAlignment = HorizontalAlignment.Center;
            tbHChn.FontSize = fontSize;
            tbHChn.IsAnnotationVisible = true;
            tbHChn.SetRectangle(xEnd - 25, yEnd + 10, 80, 25);
            tbHChn.IsProtected = true;

            // Name of Vertical Axis
            var tbVChn = GetTextBoxGraphics(layer.Elements, "VerticalChannel");
            tbVChn.Text = displaySetting.Channels[this.indexVertical].Name;
            tbVChn.LineDrawStyle = LineDrawStyle.None;
            tbVChn.Foreground = new SolidColorBrush(displaySetting.Channels[this.indexVertical].Color);
            tbVChn.FontSize = fontSize;
            tbVChn.HorizontalAlignment = HorizontalAlignment.Center;
            tbVChn.IsAnnotationVisible = true;
            // Placed beside the top-left corner of the frame, 60 pixels left of it.
            tbVChn.SetRectangle(xStart - 50 - 10, yStart, 80, 25);
            tbVChn.IsProtected = true;

            // Name of frequency
            var tbFrequency = GetTextBoxGraphics(layer.Elements, "FrequencyBar");
            tbFrequency.Text = Localizer.Instance.GetString("FunctionProperty_Frequency", "Frequency");
            tbFrequency.LineDrawStyle = LineDrawStyle.None;
            tbFrequency.HorizontalAlignment = HorizontalAlignment.Center;
            tbFrequency.IsAnnotationVisible = true;
            tbFrequency.FontSize = fontSize;
            tbFrequency.SetRectangle(0, 0, 100, 25);
            // The frequency caption and its two end values share one baseline 18 pixels above the
            // image bottom; the values sit under the frame's left and right edges.
            tbFrequency.MoveElementToNewCenter(scatterPlotSize / 2.0, scatterPlotSize - 18);
            tbFrequency.IsProtected = true;

            // Scale of frequency
            var valueStart = GetTextBoxGraphics(layer.Elements, "FrequencyStart");
            valueStart.Text = "0";
            valueStart.LineDrawStyle = LineDrawStyle.None;
            valueStart.HorizontalAlignment = HorizontalAlignment.Center;
            valueStart.IsAnnotationVisible = true;
            valueStart.FontSize = fontSize;
            valueStart.SetRectangle(0, 0, 80, 25);
            valueStart.MoveElementToNewCenter(xStart, scatterPlotSize - 18);
            valueStart.IsProtected = true;

            var valueEnd = GetTextBoxGraphics(layer.Elements, "FrequencyEnd");
            // In LSM-compatible mode the scale end is a fixed 255; otherwise it shows the largest
            // accumulated frequency, and 0 when nothing was merged (maximumFrequency still
            // float.MinValue).
            if (isLsmCompatible)
            {
                valueEnd.Text = "255";
            }
            else
            {
                valueEnd.Text = ((int)System.Math.Max(0f, maximumFrequency)).ToString();
            }
            valueEnd.LineDrawStyle = LineDrawStyle.None;
            valueEnd.HorizontalAlignment = HorizontalAlignment.Center;
            valueEnd.IsAnnotationVisible = true;
            valueEnd.FontSize = fontSize;
            valueEnd.SetRectangle(0, 0, 80, 25);
            valueEnd.MoveElementToNewCenter(xEnd, scatterPlotSize - 18);
            valueEnd.IsProtected = true;


            #endregion Metadata

            #region Remove deprecated channels

            outputImage.FreezeEvents(true);
            var channels = outputImage.Metadata.DisplaySetting.Channels;
            var outputBounds = outputImage.Bounds;
            // Display channels past the output's channel range are removed from the end, so
            // indices still to visit do not shift. With 3 entries, StartC 0 and SizeC 1, entries 2
            // and 1 are removed.
            for (var i = channels.Count - 1; i >= outputBounds.StartC + outputBounds.SizeC; i--)
            {
                channels.RemoveAt(i);
            }
            outputImage.FreezeEvents(false);
            // Raised after graphics and channel pruning so viewers refresh once with the final
            // state.
            outputImage.RaiseDataChanged();
            #endregion

            if (scatterRegions != null)
            {
                // Selected regions are recomputed against the freshly drawn plot.
                scatterRegions.Update();
            }
        }

        #endregion IIPFunctionHelper Members

        #region Methods

        /// <summary>
        /// Gets the rectangle graphics. The Instance will be created if not found in the graphic collection.
        /// </summary>
        /// <param name="elements">The elements.</param>
        /// <param name="name">The name.</param>
        /// <returns>The rectangle graphic element in <paramref name="elements"/> which has the specified <paramref name="name"/> or a new created one.</returns>
        private static RectangleGraphics GetRectangleGraphics(GraphicElementCollection elements, string name)
        {
            // Looks up by name so each call reuses the element from earlier runs; only newly
            // created elements get the name, hidden measurement and thickness.
            var te = elements.FindName(name) as RectangleGraphics;
            if (te == null)
            {
                te = new RectangleGraphics();
                te.Name = name;
                te.IsMeasurementVisible = false;
                te.StrokeThickness = 1;
                elements.Add(te);
            }
            // Stroke colour is reset and protection is lifted on every call; callers set
            // IsProtected again once they have finished updating the element.
            te.Stroke = new SolidColorBrush(Color.FromRgb(255, 255, 0));
            te.IsProtected = false;
            return te;
        }

        /// <summary>
        /// Gets the line graphics. The Instance will be created if not found in the graphic collection.
        /// </summary>
        /// <param name="elements">The elements.</param>
        /// <param name="name">The name.</param>
        /// <returns>The line graphic element in <paramref name="elements"/> which has the specified <paramref name="name"/> or a new created one.</returns>
        private static LineGraphics GetLineGraphics(GraphicElementCollection elements, string name)
        {
            var te = elements.FindName(name) as LineGraphics;
            if (te == null)
            {
                te = new LineGraphics();
                te.Name = name;
                te.IsMeasurementVisible = false;
                te.StrokeThickness = 1;
                elements.Add(te);
            }
            te.Stroke = new SolidColorBrush(Color.FromRgb(255, 255, 0));
            te.IsProtected = false;
            return te;
        }

        /// <summary>
        /// Gets the text box graphics. The Instance will be created if not found in the graphic collection.
        /// </summary>
        /// <param name="elements">The elements.</param>
        /// <param name="name">The name.</param>
        /// <returns>The text box graphic element in <paramref name="elements"/> which has the specified <paramref name="name"/> or a new created one.</returns>
        private static TextBoxGraphics GetTextBoxGraphics(GraphicElementCollection elements, string name)
        {
            var te = elements.FindName(name) as TextBoxGraphics;
            if (te == null)
            {
                te = new TextBoxGraphics();
                te.Name = name;
                te.IsMeasurementVisible = false;
                te.StrokeThickness = 1;
                elements.Add(te);
            }
            // Text boxes get the yellow colour as foreground rather than stroke; callers may still
            // override it, as the channel-name labels do.
            te.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 0));
            te.IsProtected = false;
            return te;
        }

        /// <summary>
        /// Fills the Z/T maxima cache in one pass over the whole input document, so modes that
        /// compare planes have every entry before execution starts.
        /// </summary>
        private void CacheAutoScalingValues()
        {
            if (autoScalingDimension == ScatterPlotAutoScalingMode._2D)
                return;

            var image = Input as ImageDocument;
            if (image == null)
                return;

            // A change of channel index since the last pass makes that axis scan again.
            if (lastIndexHorizontal != indexHorizontal)
            {
                isHorizontalCached = false;
            }
            if (lastIndexVertical != indexVertical)
            {
                isVerticalCached = false;
            }

            // Splits the full input document, not an ROI accessor, so maxima cover every plane of
            // the selected channel.
            var accessor = image.CreateAccessor();
            var channels = accessor.Split2d();
            foreach (var channel in channels)
            {
                // Each plane of the chosen channel raises its (Z, T) entry to its maximum;
                // Math.Max keeps any larger value already stored.
                if (!isHorizontalCached && ScaleHorizontal < 0 && channel.Bounds.StartC == indexHorizontal)

                {
                    scaleHorizontalArray[channel.Bounds.StartZ, channel.Bounds.StartT] =
                        (int)System.Math.Max(scaleHorizontalArray[channel.Bounds.StartZ, channel.Bounds.StartT], channel.Statistics().Maximum);
                }
                if (!isVerticalCached && ScaleVertical < 0 && channel.Bounds.StartC == indexVertical)
                {
                    scaleVerticalArray[channel.Bounds.StartZ, channel.Bounds.StartT] =
                        (int)System.Math.Max(scaleVerticalArray[channel.Bounds.StartZ, channel.Bounds.StartT], channel.Statistics().Maximum);
                }
                channel.Dispose();
            }
            accessor.Dispose();

            // The cache is marked as filled only for axes in automatic mode, so a later switch to
            // auto still triggers a scan.
            if (ScaleHorizontal < 0)
            {
                isHorizontalCached = true;
                lastIndexHorizontal = indexHorizontal;
            }

            if (ScaleVertical < 0)
            {
                isVerticalCached = true;
                lastIndexVertical = indexVertical;
            }
        }

        /// <summary>
        /// True only when the input is a Z stack or time series and a mode other than 2D is
        /// selected; a single plane always uses its own maxima.
        /// </summary>
        private bool UsesZTAutoscaling()
        {
            var image = Input as ImageDocument;
            if (image != null)
            {
                if (image.Bounds.IsZStack || image.Bounds.IsTimeLapse)
                {
                    // autoscaling only necessary for z or t axis auto scaling
                    if (autoScalingDimension == ScatterPlotAutoScalingMode._2D)
                        return false;

                    return true;
                }
            }
            return false;
        }

        private void UpdateAutoScalingDimensionMetadata()
        {
            var bounds = Input.Bounds;
            // Rebuilds the choices from the input bounds: SizeZ 10 and SizeT 1 offer only "2D" and
            // "All Z"; both above 1 add "All T" and "All ZT".
            listScale.Clear();
            listScale.Add(new MetadataListItem(ScatterPlotAutoScalingMode._2D, "2D"));

            if (bounds.SizeT > 1 && bounds.SizeZ > 1)
            {
                listScale.Add(new MetadataListItem(ScatterPlotAutoScalingMode.AllZ, "All Z"));
                listScale.Add(new MetadataListItem(ScatterPlotAutoScalingMode.AllT, "All T"));
                listScale.Add(new MetadataListItem(ScatterPlotAutoScalingMode.AllZT, "All ZT"));
            }
            else if (bounds.SizeZ > 1)
            {
                listScale.Add(new MetadataListItem(ScatterPlotAutoScalingMode.AllZ, "All Z"));
            }
            else if (bounds.SizeT > 1)
            {
                listScale.Add(new MetadataListItem(ScatterPlotAutoScalingMode.AllT, "All T"));
            }
            // The property now offers this list; the current AutoScalingDimension value is left as
            // it is.
            Metadata[nameof(AutoScalingDimension)].ValueMetadata = listScale;
        }
        #endregion Methods

        #region classes

        /// <summary>
        /// Container for the colocalized regions.
        /// </summary>
        public class ScatterRegions : BindableObject
        {
            /// <summary>
            /// Result of the last successful Update; the property below returns an empty image
            /// until then.
            /// </summary>
            private Image2d scatterRegionsImage;
            /// <summary>
            /// Overlay and owner are held weakly, so this container keeps neither the overlay nor
            /// the ScatterPlot alive.
            /// </summary>
            private System.WeakReference overlay;
            private System.WeakReference container;
            private ImageAccessor scatterPlotImage;

            public ScatterRegions(ScatterPlot container)
            {
                // Throws when no plot is passed, since the weak reference then has no target.
                this.container = new System.WeakReference(container);
                if (ScatterPlot == null)
                    throw new System.ArgumentException("ScatterPlot reference needed!");
            }

            /// <summary>
            /// Gets/sets the scatterplot image.
            /// </summary>
            public ImageAccessor ScatterPlotImage
            {
                get => scatterPlotImage;
                set
                {
                    // Update runs only when the accessor actually changes, or on the first
                    // assignment.
                    if (scatterPlotImage == null || scatterPlotImage != value)
                    {
                        scatterPlotImage = value;
                        Update();
                    }
                }
            }

            /// <summary>
            /// Gets the overlay.
            /// </summary>
            /// <value>The overlay.</value>
            public object Overlay
            {
                get => overlay.Target;
                set
                {
                    // The first assignment always stores and updates; later ones do so only when
                    // the target differs.
                    if (overlay == null)
                    {
                        overlay = new System.WeakReference(value);
                        Update();
                    }
                    else
                    {
                        if (overlay.Target != value)
                        {
                            overlay = new System.WeakReference(value);
                            Update();
                        }
                    }
                }
            }

            /// <summary>
            /// Gets the image containing the colocalized regions.
            /// </summary>
            public Image2d ScatterRegionsImage
            {
                get
                {
                    // Lazily creates an empty image so callers never get null before the first
                    // successful Update.
                    if (scatterRegionsImage == null)
                        scatterRegionsImage = new Image2d();
                    return scatterRegionsImage;
                }
            }
            
            /// <summary>
            /// Gets whether the overlay contains selected regions.
            /// </summary>
            public bool HasSelectedRegions
            {
                get
                {
                    // Asks for the selection regions of the current overlay each time it is read,
                    // so it reflects overlay changes without caching.
                    var regions = ColocHelper.GetSelectionRegions(Overlay);
                    return regions != null && regions.Count > 0;
                }
            }

            /// <summary>
            /// Gets the frame of the scatterplot.
            /// </summary>
            public Int32Rect Frame => ScatterPlot.Frame;
            
            /// <summary>
            /// Gets the x-scaling factor used to calculate the coordinate for the colocalized point in the original image.
            /// </summary>
            public double ScaleX
            {
                get
                {
                    // Uses the same scale GetPrimitive passes to the primitive: the fixed value,
                    // or the auto value when the setting is negative.
                    var scaleFactor = ScatterPlot.ScaleHorizontal < 0
                                          ? ScatterPlot.AutoScaleHorizontal
                                          : ScatterPlot.ScaleHorizontal;
                    // Plot pixels per intensity unit: a 409-wide frame and scale 4096 give 408 /
                    // 4096 ≈ 0.0996. A scale of 0 gives positive infinity, since the division is
                    // done in double.
                    return (Frame.Width - 1) / (double)scaleFactor;
                }
            }
            
            /// <summary>
            /// Gets the y-scaling factor used to calculate the coordinate for the colocalized point in the original image.
            /// </summary>
            public double ScaleY
            {
                get
                {
                    var scaleFactor = ScatterPlot.ScaleVertical < 0 ? ScatterPlot.AutoScaleVertical : ScatterPlot.ScaleVertical;
                    // Same mapping for the vertical axis, using the frame height and the vertical
                    // scale.
                    return (Frame.Height - 1) / (double)scaleFactor;

                }
            }

            /// <summary>
            /// Null once the owning plot has been collected, because only a weak reference to it is
            /// kept.
            /// </summary>
            private ScatterPlot ScatterPlot => container?.Target as ScatterPlot;

            /// <summary>
            /// Updates the colocalized regions.
            /// Do not use this method, since a intended action needs to be done beforhand.
            /// </summary>
            public void Update()
            {
                // Regions are computed only with an output accessor, an overlay with selected
                // regions, a non-empty frame and Gray8 output; otherwise the previous image is
                // kept.
                if (scatterPlotImage == null ||
                    overlay == null ||
                    !HasSelectedRegions ||
                    ScatterPlot.Frame == System.Windows.Int32Rect.Empty ||
                    ScatterPlot.OutputResolution != PixelType.Gray8)
                    return;

                var selectedRegions = ColocHelper.GetSelectionRegions(Overlay);
                if (selectedRegions == null || selectedRegions.Count == 0)
                    return;

                // Replaces the previous regions image instead of combining with it.
                scatterRegionsImage = ColocHelper.MaskRegionsImage2d(ScatterPlotImage, selectedRegions);
            }


            /// <summary>
            /// Shallow clone this instance.
            /// </summary>
            public ScatterRegions ShallowClone()
            {
                // Shares the regions image and the overlay weak reference with this instance; the
                // scatter plot accessor is not carried over, so the clone's Update does nothing
                // until one is assigned.
                return new ScatterRegions(ScatterPlot) { scatterRegionsImage = scatterRegionsImage, overlay = overlay };
            }
        }

        #endregion

    }
}

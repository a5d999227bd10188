/*
 * Smooths an image by replacing each pixel with the mean over a neighbourhood sized per axis,
 * repeated Count times, with each pass handed to the base class's 2D or 3D path, which ends in a
 * Lowpass2d or Lowpass3d primitive. ExecuteCore creates the composer that progress reporting and
 * sub-function runs share for the length of one run. ExecuteImageAccessorArray sets globalWeights
 * and passes each plane collection to Executer, which reenters the base array path through the
 * composer. For several passes, the 2D and 3D methods alternate between a standalone temporary
 * image and the output, widening the ROI by the combined kernel reach and restoring it before the
 * last pass. Tile size and tile mode are worked out again before every pass.
 */
using System;
using System.Linq;
using Zenlelio.Micro;
using CyriTix;
using ZenPrimitives = CyriTix.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Processing.Reflection;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Image processing function for Lowpass.
    /// </summary>
    [Function("Lowpass", "Determines the local (pixelwise) mean in an image, given a neighbourhood specified by the kernel sizes.")]
    [PreviewProvider(typeof(ImagePyramidPreviewProvider))]
	public class Lowpass : MultiDimensionalIPFunction1In1Out
    {
        /// <summary>
        /// Exists only while ExecuteCore runs and is null otherwise. GetProgressInfo checks it for
        /// null, but Executer and the closing copy steps use it directly, so they only work inside
        /// ExecuteCore.
        /// </summary>
        private ImageProcessingFunction.FunctionComposer composer;
        /// <summary>
        /// Weight given to each composer-run piece of work. It is set in ExecuteImageAccessorArray
        /// before any pass runs. Example: TotalLoopCount 2, channel split with SizeM 3 and Count 3
        /// give 1 / (2 * 6) = 1/12.
        /// </summary>
        private double globalWeights;

        /// <summary>
        /// Initializes a new instance of the <see cref="Lowpass"/> class.
        /// </summary>
        public Lowpass()
        {
            // Full-image tiling is only the starting point. GetOptimalTileSize resets both modes
            // to full image before every pass and may switch them to lines.
            this.TileMode = CyriTix.Primitives.Image2dTileMode.UseFullImage;
            this.BlockMode = CyriTix.Primitives.Image3dTileMode.UseFullImage;

            // The default of 3 for the kernel sizes stands until UpdateKernelSizeMetadata caps the
            // kernel ranges' maxima at the input's extents.
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("Count", new RangeMetadata(1, 100, 1), 1, ShowAllMode.ShowAlways));
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("KernelSize", new RangeMetadata(3, 255, 2), 3, ShowAllMode.ShowAlways));
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("KernelSizeX", new RangeMetadata(1, 255, 2), 3, ShowAllMode.ShowAlways));
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("KernelSizeY", new RangeMetadata(1, 255, 2), 3, ShowAllMode.ShowAlways));
            this.MetadataAdd3rd("KernelSize3rd", new RangeMetadata(1, 255, 2), 3, true);

            // These replace the ShowAllMode.ShowAlways given at registration. The per-axis sizes link to
            // the target image dimension, while the combined KernelSize links to its source,
            // because it stores nothing of its own.
            this.Metadata["KernelSizeX"].ShowAll = ShowAllMode.LinkTargetImageDimension;
            this.Metadata["KernelSizeY"].ShowAll = ShowAllMode.LinkTargetImageDimension;
            this.Metadata["KernelSize3rd"].ShowAll = ShowAllMode.LinkTargetImageDimension;
            this.Metadata["KernelSize"].ShowAll = ShowAllMode.LinkSource;

            // Channel is the default split mode. The subset accessor overrides below still always
            // ask for planes, while ExecuteImageAccessorArray and
            // InitializeOutputImageDocumentOverride read this value.
            this.ImageAccessorSplitMode = ImageSubsetSplitMode.Channel;
        }

        /// <summary>
        /// Gets or sets the number of passes that are executed with the specified kernel size.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public int Count
        {
            // The unboxing cast needs the stored per-channel value to be exactly an int; any other
            // boxed type throws InvalidCastException.
            get { return (int)GetCurrentChannelParameterValue("Count"); }
            set { SetCurrentChannelParameterValue("Count", value); }
        }

        /// <summary>
        /// Gets or sets the kernel size.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public int KernelSize
        {
            // Reading returns only KernelSizeX, so after KernelSizeX and KernelSizeY are set to
            // different values, this getter does not reflect the Y size.
            get { return (int)GetCurrentChannelParameterValue("KernelSizeX"); }
            set
            {
                SetCurrentChannelParameterValue("KernelSizeX", (value));
                SetCurrentChannelParameterValue("KernelSizeY", (value));

                // With no third dimension, KernelSize3rd keeps its earlier value, and a later
                // switch to Z or T uses that old size.
                if (this.Dimension3rd != ThirdProcessingDimension.None)
                    SetCurrentChannelParameterValue("KernelSize3rd", (value));
            }
        }

        /// <summary>
        /// Gets or sets the horizontal kernel size.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        [ScalesWith(ImageDimension.X)]
        [ValueRange(true, MinInclusive = 1, MaxInclusive = Int32.MaxValue, SmallStep = 2, LargeStep = 10)]
        public int KernelSizeX
        {
            get { return (int)GetCurrentChannelParameterValue("KernelSizeX"); }
            set { SetCurrentChannelParameterValue("KernelSizeX", (value)); }
        }

        /// <summary>
        /// Gets or sets the vertical kernel size.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        [ScalesWith(ImageDimension.Y)]
        [ValueRange(true, MinInclusive = 1, MaxInclusive = Int32.MaxValue, SmallStep = 2, LargeStep = 10)]
        public int KernelSizeY
        {
            get { return (int)GetCurrentChannelParameterValue("KernelSizeY"); }
            set { SetCurrentChannelParameterValue("KernelSizeY", (value)); }
        }

        /// <summary>
        /// Gets or sets the kernel size of the third dimension (which may be Z or T).
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        [ValueRange(true, MinInclusive = 1, MaxInclusive = Int32.MaxValue, SmallStep = 2, LargeStep = 10)]
        public int KernelSize3rd
        {
            // Used as KernelSizeZ of the 3D primitive and applied along UsedImageDimension; the
            // border arithmetic treats it like the X and Y sizes.
            get { return (int)GetCurrentChannelParameterValue("KernelSize3rd"); }
            set { SetCurrentChannelParameterValue("KernelSize3rd", (value)); }
        }

        /// <summary>
        /// Executes the current function and returns the output image. The input will be left untouched.
        /// <para />
        /// Note: Intended for implementing macro functions.
        /// </summary>
        /// <param name="input">
        /// Any valid image object is accepted (<see cref="CyriTix.IImage"/>). If the specified image is an
        /// <see cref="CyriTix.ImageDocument"/>, the output image will also be an image document. Otherwise,
        /// the output image will be a standalone <see cref="CyriTix.ImageAccessor"/> instance.
        /// </param>
        /// <param name="kernelSizeX">Setter for <see cref="KernelSizeX"/> property.</param>
        /// <param name="kernelSizeY">Setter for <see cref="KernelSizeY"/> property.</param>
        /// <param name="kernelSize3rd">Setter for <see cref="KernelSize3rd"/> property.</param>
        /// <param name="count">Setter for <see cref="Count"/> property.</param>
        /// <param name="dimension3rd">Setter for <see cref="Dimension3rd"/> property.</param>
        /// <returns>Returns the output image (with <see cref="Output"/> type).</returns>
        public static Object Execute(IImage input, int kernelSizeX, int kernelSizeY, int kernelSize3rd, int count, ThirdProcessingDimension dimension3rd)
        {
            // Each property is set directly, so the order of these assignments does not change the
            // stored values; setting Dimension3rd later does not alter KernelSize3rd.
            Lowpass function = new Lowpass();
            function.KernelSizeX = kernelSizeX;
            function.KernelSizeY = kernelSizeY;
            function.KernelSize3rd = kernelSize3rd;
            function.Count = count;
            function.Dimension3rd = dimension3rd;
            function.Input = input;

            // The output's kind follows the input's. For any other IImage, no execution happens
            // and Output is returned as it was.
            if (input is ImageDocument)
            {
                function.Output = new ImageDocument();
                function.Execute();
            }
            else if (input is ImageAccessor)
            {
                function.Output = ImageAccessor.CreateStandaloneInstance(input as ImageAccessor);
                function.Execute();
            }

            // Failures during Execute are recorded in LastError rather than thrown here; the
            // helper is consulted only when one was recorded.
            if (function.LastError != null)
                ProcessingExceptionHelper.ThrowIfFaulted(typeof(Lowpass), function);

            return function.Output;
        }


        #region Overridden methods

        /// <inheritdoc/>
        public override void UpdateMetadata()
        {
            // The base update runs first, then the kernel ranges are narrowed to the input's
            // sizes.
            base.UpdateMetadata();
            UpdateKernelSizeMetadata();
        }

        public override bool HasMultiChannelPropertiesOverride()
        {
            return true;
        }

        /// <inheritdoc/>
        public override ProgressInfo GetProgressInfo()
        {
            // During a run, the base progress is passed through the composer, so weighted
            // sub-function and delegate runs are included; outside a run, only base progress is
            // returned.
            return
                this.composer != null ?
                this.composer.GetProgressInfo(base.GetProgressInfo()) :
                base.GetProgressInfo();
        }

        protected override void ExecuteCore()
        {
            // Must exist before base.ExecuteCore, because the array path reaches Executer and the
            // copy steps, and both call the composer.
            this.composer = new ImageProcessingFunction.FunctionComposer(this);
            this.ProgressMessage = Localizer.Instance.GetStringFormat("ImageProcessing_Lowpass_ProgressMessageFormat", "Running Lowpass on {0}...", this.Input);

            try
            {
                base.ExecuteCore();
            }
            finally
            {
                // Runs in finally, so even after an exception the message is cleared and
                // GetProgressInfo goes back to base progress.
                this.ProgressMessage = String.Empty;
                this.composer = null;
            }
        }

        protected override ImageAccessorCollection[] GetInputSubsetImageAccessors(ImageSubsetSplitMode splitMode)
        {
            // The requested split mode is ignored; subsets are always built per plane.
            return base.GetInputSubsetImageAccessors(ImageSubsetSplitMode.Plane);
        }

        protected override ImageAccessorCollection[] GetOutputSubsetImageAccessors(ImageSubsetSplitMode splitMode)
        {
            return base.GetOutputSubsetImageAccessors(ImageSubsetSplitMode.Plane);
        }

        protected override void ExecuteImageAccessorArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            // With an ROI, work is always split by plane; otherwise the configured mode (Channel
            // by default) is used.
            ImageSubsetSplitMode splitMode = this.RoiBounds != null ?
                ImageSubsetSplitMode.Plane :
                this.ImageAccessorSplitMode;

            // In channel mode each channel counts as a separate run, so the loop count is
            // multiplied by the channel count SizeM; in plane mode it counts once.
            double countForRoiCompatibility = this.TotalLoopCount * (splitMode == ImageSubsetSplitMode.Channel ? inputImageAccessorArray[0].Bounds.SizeM : 1);
            // Gives 1 for Count 1, 2 or 4 and 2 for Count 3 or 5. The extra unit matches the
            // closing copy run that the 2D and 3D methods add only for odd Count above 1.
            double tileCount = 1 + (this.Count > 1 ? this.Count % 2 : 0);
            this.globalWeights = 1d / (tileCount * countForRoiCompatibility);

            // Both collections are split the same way along ProcessingDimension, so the nth input
            // subset pairs with the nth output subset when Executer runs.
            var poolInput = inputImageAccessorArray[0].GetImageAccessorCollection(splitMode, this.ProcessingDimension);
            var poolOutput = outputImageAccessorArray[0].GetImageAccessorCollection(splitMode, this.ProcessingDimension);

            ImageExtensions.ExecuteImageAccessorCollection(poolInput, poolOutput, Executer);
        }

        protected override void ExecuteImageAccessor2d(ImageAccessor inputImageAccessor, ImageAccessor outputImageAccessor)
        {
            // Every pass overwrites TileSize with its own estimate; the value saved here is put
            // back at the end.
            int origianlTileSize = this.TileSize;
            if (this.Count > 1)
            {
                SubsetBounds originalRoiBounds = null;
                // Total reach of Count passes across both sides. Example: KernelSizeX 5 and Count
                // 3 give 2 * 2 * 3 = 12, so the ROI grows by 6 on each side. An even size such as
                // 4 gives the same reach as 5.
                int borderX = 2 * (this.KernelSizeX / 2) * this.Count;
                int borderY = 2 * (this.KernelSizeY / 2) * this.Count;

                var outputRoiImageAccessor = outputImageAccessor;
                var roiBounds = base.RoiBounds;
                // The intermediate passes need neighbours outside the ROI, so the bounds are
                // widened and then clipped by Intersect to the input, so growth is smaller near
                // image edges.
                if (roiBounds != null)
                {
                    originalRoiBounds = roiBounds.Clone();
                    roiBounds.StartX -= borderX / 2;
                    roiBounds.SizeX += borderX;
                    roiBounds.StartY -= borderY / 2;
                    roiBounds.SizeY += borderY;
                    roiBounds.Intersect(inputImageAccessor.Bounds);
                    // With an ROI, the intermediate passes write to a standalone copy instead of
                    // the real output. The real output receives only the final result, through the
                    // last pass or the copy below.
                    outputRoiImageAccessor = ImageAccessor.CreateStandaloneInstance(outputImageAccessor);
                }

                var internalTempImageAccessor = ImageAccessor.CreateStandaloneInstance(outputImageAccessor);

                this.TileSize = GetOptimalTileSize(inputImageAccessor, internalTempImageAccessor);
                // The first pass always reads the real input and writes the temporary image.
                base.ExecuteImageAccessor2d(inputImageAccessor, internalTempImageAccessor);

                for (int i = 1; i < this.Count; ++i)
                {
                    // Odd i reads temp and writes outputRoi; even i does the reverse. Example,
                    // Count 3: input→temp, temp→outputRoi, outputRoi→temp, so the result ends in
                    // temp. Without an ROI, outputRoi is the output itself, so for even Count the
                    // result lands there directly.
                    var inputCurrent = (i % 2 > 0) ? internalTempImageAccessor : outputRoiImageAccessor;
                    var outputCurrent = (i % 2 == 0) ? internalTempImageAccessor : outputRoiImageAccessor;

                    // Before the last pass, the original ROI is restored so only that region is
                    // computed. For even Count, the last pass (odd i) is sent to the real output.
                    // For odd Count, it writes temp and the copy below delivers it.
                    if (i == this.Count - 1 && originalRoiBounds != null)
                    {
                        this.RoiBounds = originalRoiBounds.Clone();

                        if (this.Count % 2 == 0)
                            outputCurrent = outputImageAccessor;
                    }

                    this.TileSize = GetOptimalTileSize(inputCurrent, outputCurrent);

                    // Progress restarts at zero for every pass.
                    this.ProgressPercentage = 0;
                    base.ExecuteImageAccessor2d(inputCurrent, outputCurrent);
                }

                // Odd Count leaves the result in the temporary image. With an ROI, the flat copy
                // keeps the original pixels outside it; without one, the whole image is copied.
                // Both copies run through the composer with globalWeights.
                if (this.Count % 2 > 0)
                {
                    if (this.RoiBounds != null)
                    {
                        var copy = new CopyImageFlat()
                        {
                            RoiBounds = this.RoiBounds.Clone(),
                            RoiExterior = RoiExterior.KeepValues,
                            Input = internalTempImageAccessor,
                            Output = outputImageAccessor,
                        };

                        composer.ExecuteSubFunction(copy, this.globalWeights);
                    }
                    else
                    {
                        var copy = new CopyImage()
                        {
                            Input = internalTempImageAccessor,
                            Output = outputImageAccessor,
                        };

                        composer.ExecuteSubFunction(copy, this.globalWeights);
                    }
                }

                // Puts back the caller's ROI; when none was set, this assigns null again.
                this.RoiBounds = originalRoiBounds;
            }
            else
            {
                // A single pass needs no temporary image or ROI widening and goes straight from
                // input to output.
                this.TileSize = GetOptimalTileSize(inputImageAccessor, outputImageAccessor);
                base.ExecuteImageAccessor2d(inputImageAccessor, outputImageAccessor);
            }
            this.TileSize = origianlTileSize;
        }

        protected override void ExecuteImageAccessor3d(ImageAccessor inputImageAccessor, ImageAccessor outputImageAccessor)
        {
            int origianlTileSize = this.TileSize;
            if (this.Count > 1)
            {
                SubsetBounds originalRoiBounds = null;
                int borderX = 2 * (this.KernelSizeX / 2) * this.Count;
                int borderY = 2 * (this.KernelSizeY / 2) * this.Count;
                // Same reach formula as X and Y, applied along UsedImageDimension. Example:
                // KernelSize3rd 3 and Count 2 give 4, so 2 on each side.
                int border3rd = 2 * (this.KernelSize3rd / 2) * this.Count;

                var outputRoiImageAccessor = outputImageAccessor;
                var roiBounds = base.RoiBounds;
                if (roiBounds != null)
                {
                    originalRoiBounds = roiBounds.Clone();
                    roiBounds.StartX -= borderX / 2;
                    roiBounds.SizeX += borderX;
                    roiBounds.StartY -= borderY / 2;
                    roiBounds.SizeY += borderY;
                    // The third axis is widened only when the exterior keeps original pixels;
                    // otherwise the ROI keeps its extent along that axis.
                    if (this.RoiExterior == RoiExterior.KeepValues)
                    {
                        roiBounds.SetStart(this.UsedImageDimension, roiBounds.GetStart(this.UsedImageDimension) - border3rd / 2);
                        roiBounds.SetSize(this.UsedImageDimension, roiBounds.GetSize(this.UsedImageDimension) + border3rd);
                    }

                    roiBounds.Intersect(inputImageAccessor.Bounds);
                    outputRoiImageAccessor = ImageAccessor.CreateStandaloneInstance(outputImageAccessor);
                }

                var internalTempImageAccessor = ImageAccessor.CreateStandaloneInstance(outputImageAccessor);

                this.TileSize = GetOptimalTileSize(inputImageAccessor, internalTempImageAccessor);
                base.ExecuteImageAccessor3d(inputImageAccessor, internalTempImageAccessor);

                // Same alternation, last-pass redirect and odd-Count copy as in the 2D method.
                for (int i = 1; i < this.Count; ++i)
                {
                    var inputCurrent = (i % 2 > 0) ? internalTempImageAccessor : outputRoiImageAccessor;
                    var outputCurrent = (i % 2 == 0) ? internalTempImageAccessor : outputRoiImageAccessor;

                    if (i == this.Count - 1 && originalRoiBounds != null)
                    {
                        this.RoiBounds = originalRoiBounds.Clone();

                        if (this.Count % 2 == 0)
                            outputCurrent = outputImageAccessor;

                    }

                    this.TileSize = GetOptimalTileSize(inputCurrent, outputCurrent);

                    this.ProgressPercentage = 0;
                    base.ExecuteImageAccessor3d(inputCurrent, outputCurrent);
                }

                if (this.Count % 2 > 0)
                {
                    if (this.RoiBounds != null)
                    {
                        var copy = new CopyImageFlat()
                        {
                            RoiBounds = this.RoiBounds.Clone(),
                            RoiExterior = RoiExterior.KeepValues,
                            Input = internalTempImageAccessor,
                            Output = outputImageAccessor,
                        };

                        composer.ExecuteSubFunction(copy, this.globalWeights);
                    }
                    else
                    {
                        var copy = new CopyImage()
                        {
                            Input = internalTempImageAccessor,
                            Output = outputImageAccessor,
                        };

                        composer.ExecuteSubFunction(copy, this.globalWeights);
                    }
                }

                this.RoiBounds = originalRoiBounds;
            }
            else
            {
                this.TileSize = GetOptimalTileSize(inputImageAccessor, outputImageAccessor);
                base.ExecuteImageAccessor3d(inputImageAccessor, outputImageAccessor);
            }
            this.TileSize = origianlTileSize;
        }

        protected override void InitializeOutputImageDocumentOverride(ImageDocument referenceImageDocument, ImageDocument outputImageDocument)
        {
            // In channel mode, the output document is built here: channels outside the wrapped
            // region are skipped first, then layout, a cloned metadata set and the document
            // subtype are taken from the reference. Other modes use the base setup.
            if (this.ImageAccessorSplitMode == ImageSubsetSplitMode.Channel)
            {
                this.SkipChannelsOutsideWrappedRegion(referenceImageDocument as ImageDocumentWrapper, outputImageDocument);

                outputImageDocument.InitializeFrom(referenceImageDocument);

                // Copy metadata.
                outputImageDocument.SetMetadata(referenceImageDocument.Metadata.Clone());

                // Copy additional meta information.
                outputImageDocument.DocumentSubType = referenceImageDocument.DocumentSubType;
            }
            else
            {
                base.InitializeOutputImageDocumentOverride(referenceImageDocument, outputImageDocument);
            }
        }

        #endregion


        #region Protected methods for primitive

        protected override void Execute2d(ZenPrimitives.Image2d input, ZenPrimitives.Image2d output, TileContext tileContext)
        {
            // The output tile takes its layout from the input tile before the primitive writes
            // into it.
            output.InitializeFrom(input);

            // A new primitive is built per tile, with its kernel clamped to the current accessor's
            // bounds. ExecuteSite is attached only for this call and detached after it.
            var function = Get2dPrimitive();
            function.ExecuteSite = base.ExecuteSite;
            function.Execute(input, output);
            function.ExecuteSite = null;
        }

        protected override void Execute3d(ZenPrimitives.Image3d input, ZenPrimitives.Image3d output, BlockContext blockContext)
        {
            output.InitializeFrom(input);

            var function = Get3dPrimitive();
            function.ExecuteSite = base.ExecuteSite;
            function.Execute(input, output);
            function.ExecuteSite = null;
        }

        protected override CyriTix.Primitives.ImageProcessingPrimitive GetPrimitive()
        {
            // The 3D primitive is chosen whenever the function is multidimensional; otherwise the
            // 2D one is used.
            if (this.IsMultiDimensional)
                return Get3dPrimitive();

            return Get2dPrimitive();
        }

        #endregion


        #region Private methods

        private void Executer(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            // Calls base.ExecuteImageAccessorArray, which binds to the base method and not to this
            // class's override, so the per-plane split here is not repeated. The composer weights
            // each run by globalWeights.
            this.composer.ExecuteDelegateFunction(new ImageProcessingFunction.FunctionComposer.DelegateExecuteImageAccessorArray(base.ExecuteImageAccessorArray), inputImageAccessorArray, outputImageAccessorArray, this.globalWeights);
        }

        #region Metadata handling methods

        private void UpdateKernelSizeMetadata()
        {
            // With no input, the ranges stay as they are.
            IImage input = this.Input;
            if (input != null)
            {
                var bounds = input.Bounds.Clone();

                var kernelSizeX = GetRange("KernelSizeX");
                // Example: an input of 512 x 256 with 10 planes along UsedImageDimension gives X
                // max 512, Y max 256, third max 10, and KernelSize max min(512, 256, 10) = 10.
                kernelSizeX.Maximum = bounds.SizeX;

                var kernelSizeY = GetRange("KernelSizeY");
                kernelSizeY.Maximum = bounds.SizeY;

                var kernelSize3rd = GetRange("KernelSize3rd");
                kernelSize3rd.Maximum = bounds.GetSize(this.UsedImageDimension);

                int kernelSizeMax = Math.Min(bounds.SizeX, bounds.SizeY);
                // The third extent limits the combined size only when a third dimension is in use.
                if (this.UsedImageDimension != ImageDimension.None)
                    kernelSizeMax = Math.Min(kernelSizeMax, bounds.GetSize(this.UsedImageDimension));

                var kernelSize = GetRange("KernelSize");
                kernelSize.Maximum = kernelSizeMax;
            }
        }

        private RangeMetadata GetRange(string name)
        {
            return this.Metadata.GetValueMetadata<RangeMetadata>(name);
        }

        #endregion

        #region Get primitives methods

        private Zenlelio.Micro.Processing.Primitives.Lowpass2d Get2dPrimitive()
        {
            // Kernel sizes are clamped to the current accessor's corrected bounds. Example: a
            // region 3 pixels wide with KernelSizeX 7 gives the primitive 3. With no current
            // accessor, the sizes pass through unclamped.
            SubsetBounds bounds = this.CurrentImageAccessor != null ?
                this.CurrentImageAccessor.GetCorrectBounds(true, true)
                : null;

            var function = new Zenlelio.Micro.Processing.Primitives.Lowpass2d()
            {
                KernelSizeX = (bounds != null ? Math.Min(bounds.SizeX, this.KernelSizeX) : this.KernelSizeX),
                KernelSizeY = (bounds != null ? Math.Min(bounds.SizeY, this.KernelSizeY) : this.KernelSizeY),
            };

            return function;
        }

        private Zenlelio.Micro.Processing.Primitives.Lowpass3d Get3dPrimitive()
        {
            SubsetBounds bounds = this.CurrentImageAccessor != null ?
                    this.CurrentImageAccessor.GetCorrectBounds(true, true)
                    : null;

            var function = new Zenlelio.Micro.Processing.Primitives.Lowpass3d()
            {
                KernelSizeX = (bounds != null ? Math.Min(bounds.SizeX, this.KernelSizeX) : this.KernelSizeX),
                KernelSizeY = (bounds != null ? Math.Min(bounds.SizeY, this.KernelSizeY) : this.KernelSizeY),
                KernelSizeZ = (bounds != null ? Math.Min(bounds.GetSize(this.UsedImageDimension), this.KernelSize3rd) : this.KernelSize3rd),
            };

            return function;
        }

        #endregion

        #region Optimal TileSize methods

        /// <summary>
        /// Computes the optimal TileSize.
        /// </summary>
        /// <param name="inputImageAccessor"> Input image to take meta-information into account.</param>
        /// <param name="outputImageAccessor"> Output image to take meta-information into account.</param>
        /// <returns> a stride size that is optimal.</returns>
        private int GetOptimalTileSize(ImageAccessor inputImageAccessor, ImageAccessor outputImageAccessor)
        {

            // Since the MemoryConsumption of Lowpass differs drastically for cache miss and hit,
            // we manually compute the ideal strideSize for a specific cache.
                   
            int optimalTileSize;
            // Lower bound used when the estimates below are small. It is replaced whenever a
            // branch computes an estimate.
            int maxCacheSize = 2048;  

            if (this.ProcessingDimension == ImageDimension.None)
            {
                // Resetting first means each call, and so each pass, decides the mode again, based
                // on the current pixel types and image width.
                this.TileMode = CyriTix.Primitives.Image2dTileMode.UseFullImage;

                var border = GetBorder2d();
                // The primitive's own suggestion for the input and output pixel types and the
                // thread count.
                optimalTileSize = Get2dPrimitive().GetOptimalTileSize(0, this.MaxThreadCount, new PixelType[] { inputImageAccessor.PixelType, outputImageAccessor.PixelType });

                if (this.TileMode == CyriTix.Primitives.Image2dTileMode.UseFullImage)
                {
                    //estimate memory consumption of portion of image
                    maxCacheSize = outputImageAccessor.Bounds.SizeX + border.TotalHeight * (inputImageAccessor.Bounds.SizeX + border.TotalWidth);

                    if(optimalTileSize < maxCacheSize * 2)
                        this.TileMode = CyriTix.Primitives.Image2dTileMode.UseLines;
                }

                if (this.TileMode == CyriTix.Primitives.Image2dTileMode.UseLines)
                {
                    //estimate memory consumption of only a stride of lines
                    maxCacheSize = 1 + border.TotalHeight * border.TotalWidth;
                    maxCacheSize = Math.Max(2048, maxCacheSize * 10);
                }
            }
            else
            {
                this.BlockMode = CyriTix.Primitives.Image3dTileMode.UseFullImage;

                var border = GetBorder3d();
                optimalTileSize = Get3dPrimitive().GetOptimalTileSize(0, this.MaxThreadCount, new PixelType[] { inputImageAccessor.PixelType, outputImageAccessor.PixelType });

                if (this.BlockMode == CyriTix.Primitives.Image3dTileMode.UseFullImage)
                {
                    //estimate memory consumption of portion of image
                    maxCacheSize = outputImageAccessor.Bounds.SizeX + border.TotalDepth * border.TotalHeight * (inputImageAccessor.Bounds.SizeX + border.TotalWidth);

                    if (optimalTileSize < maxCacheSize * 2)
                        this.BlockMode = CyriTix.Primitives.Image3dTileMode.UseLines;
                }

                if (this.BlockMode == CyriTix.Primitives.Image3dTileMode.UseLines)
                {
                    //estimate memory consumption of only a stride of lines
                    maxCacheSize = 1 + border.TotalDepth * border.TotalHeight * border.TotalWidth;
                    maxCacheSize = Math.Max(2048, maxCacheSize * 10);
                }
            }

            // The larger of the estimate and the primitive's suggestion wins. Example: lines mode
            // with an estimate of 2048 and a suggestion of 4096 returns 4096.
            return Math.Max(maxCacheSize, optimalTileSize);
        }

        #endregion

        #endregion
    }
}

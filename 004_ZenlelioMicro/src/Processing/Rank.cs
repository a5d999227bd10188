/*
 * Wraps a neighbourhood rank operation as an image processing function with per-channel rank and
 * kernel-size settings, backed by metadata that the UI reads and caps. On execution the input is
 * split into accessor collections. Each collection runs through a FunctionComposer with a fixed
 * progress weight. The base pipeline then calls Execute2d or Execute3d per tile, and each call
 * builds a fresh Rank2d or Rank3d primitive with the kernel clamped to the current accessor's
 * bounds. The composer exists only while ExecuteCore runs, and GetProgressInfo falls back to the
 * base information outside that window.
 */
using System;
using System.Linq;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Processing.Reflection;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Defines a Rank image processing function.
    /// </summary>
    [PreviewProvider(typeof(ImagePyramidPreviewProvider))]
    [Function("Rank", "Performs a Rank operation.")]
    public class Rank : MultiDimensionalIPFunction1In1Out
    {
        #region Fields

        // reset in ExecuteCore
        private FunctionComposer composer;
        /// <summary>
        /// Progress share given to each accessor collection. It is computed in
        /// ExecuteImageAccessorArray and handed to the composer by Executer.
        /// </summary>
        private double globalWeights;

        #endregion

        /// <summary>
        /// Initializes a new instance of <see cref="Rank"/>.
        /// </summary>
        public Rank()
        {
            // Only the 2D primitive receives this flag. Get3dPrimitive constructs Rank3d without
            // it.
            UseCPP = true;

            TileMode = Image2dTileMode.Recommended;
            BlockMode = Image3dTileMode.Recommended;
            // The user-facing rank is 1-based, and the primitives later receive RankValue - 1. The
            // maximum set here is replaced by UpdateRankUI with the largest kernel volume over all
            // channels.
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("RankValue", new RangeMetadata(1, 9, 1), 3, ShowAllMode.Perpetual));
            // Maxima of all kernel-size ranges are overwritten by UpdateKernelSizeMetadata once an
            // input is present, so 255 is only the value used without input.
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("KernelSize", new RangeMetadata(3, 255, 2), 3, ShowAllMode.Perpetual));
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("KernelSizeX", new RangeMetadata(1, 255, 2), 3, ShowAllMode.Perpetual));
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("KernelSizeY", new RangeMetadata(1, 255, 2), 3, ShowAllMode.Perpetual));
            MetadataAdd3rd("KernelSize3rd", new RangeMetadata(1, 255, 2), 3, true);
            // The combined KernelSize is shown initially while the per-axis sizes stay hidden. The
            // combined setter writes all three stored values, so the hidden ones stay in step.
            Metadata["KernelSizeX"].ShowAll = ShowAllMode.HiddenPerpetual;
            Metadata["KernelSizeY"].ShowAll = ShowAllMode.HiddenPerpetual;
            Metadata["KernelSize3rd"].ShowAll = ShowAllMode.HiddenPerpetual;
            Metadata["KernelSize"].ShowAll = ShowAllMode.Initial;

            // Default split used by ExecuteImageAccessorArray. It is replaced by Tile whenever
            // RoiBounds is set.
            ImageAccessorSplitMode = ImageSubsetSplitMode.SlicePane;
        }

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether to use the C++ implementation of the rank filter.
        /// </summary>
        public bool UseCPP { get; set; }

        /// <summary>
        /// Gets or sets rank value to use in the rank filter.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public int RankValue
        {
            // Values are stored per channel, and MultiChannelParameterIndex selects which
            // channel's value is read or written, as UpdateRankUI relies on.
            get { return (int)GetCurrentChannelParameterValue("RankValue"); }
            set { SetCurrentChannelParameterValue("RankValue", value); }
        }

        /// <summary>
        /// Gets or sets size of the kernel.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public int KernelSize
        {
            // There is no separate stored value: the getter reports the X size, so with X 5 and Y
            // 3 it returns 5.
            get { return (int)GetCurrentChannelParameterValue("KernelSizeX"); }
            set
            {
                SetCurrentChannelParameterValue("KernelSizeX", value);
                SetCurrentChannelParameterValue("KernelSizeY", value);
                // In a 2D configuration the third size is left untouched and keeps whatever it
                // held before.
                if (Dimension3rd != ThirdProcessingDimension.NotApplicable)
                {
                    SetCurrentChannelParameterValue("KernelSize3rd", value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the size of the kernel in the X direction.
        /// </summary>
        [ScalesWith(ImageDimension.X)]
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public int KernelSizeX
        {
            get { return (int)GetCurrentChannelParameterValue("KernelSizeX"); }
            set { SetCurrentChannelParameterValue("KernelSizeX", value); }
        }

        /// <summary>
        /// Gets or sets the size of the kernel in the Y direction.
        /// </summary>
        [ScalesWith(ImageDimension.Y)]
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public int KernelSizeY
        {
            get { return (int)GetCurrentChannelParameterValue("KernelSizeY"); }
            set { SetCurrentChannelParameterValue("KernelSizeY", value); }
        }

        /// <summary>
        /// Gets or sets the size of the kernel in the third direction.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public int KernelSize3rd
        {
            get { return (int)GetCurrentChannelParameterValue("KernelSize3rd"); }
            set { SetCurrentChannelParameterValue("KernelSize3rd", value); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Updates the function metadata.
        /// </summary>
        public override void UpdateMetadata()
        {
            base.UpdateMetadata();

            // Kernel-size maxima are set first; UpdateRankUI then clamps the stored sizes and
            // derives the rank maximum from them.
            UpdateKernelSizeMetadata();
            UpdateRankUI();
        }

        /// <summary>
        /// Indicates whether the function has multi-channel properties.
        /// </summary>
        /// <returns></returns>
        public override bool HasMultiChannelPropertiesOverride()
        {
            return true;
        }

        /// <summary>
        /// Gets the progress information.
        /// </summary>
        /// <returns>
        /// The progress information.
        /// </returns>
        public override ProgressInfo GetProgressInfo()
        {
            // The field is read once so the null check and the call see the same reference even if
            // ExecuteCore clears it between them.
            var composer = this.composer;
            var info = base.GetProgressInfo();
            return composer != null ? composer.GetProgressInfo(info) : info;
        }

        #region IImageProcessingFunction Member

        /// <summary>
        /// Executes the specific image processing Core.
        /// </summary>
        protected override void ExecuteCore()
        {
            // Executer dereferences composer, so it must exist before the base pipeline starts.
            // The finally block clears it after success or an exception so progress reporting
            // reverts to the base information.
            composer = new FunctionComposer(this);
            try
            {
                base.ExecuteCore();
            }
            finally
            {
                composer = null;
            }
        }

        /// <summary>
        /// Gets the input image accessor collections.
        /// </summary>
        /// <param name="splitMode">the split mode.</param>
        /// <returns>The arrays of input image accessors.</returns>
        protected override ImageAccessorCollection[] GetInputSubsetImageAccessors(ImageSubsetSplitMode splitMode)
        {
            // The requested split mode is ignored; subsets are always tiled.
            return base.GetInputSubsetImageAccessors(ImageSubsetSplitMode.Tile);
        }

        /// <summary>
        /// Gets the output image accessor collections.
        /// </summary>
        /// <param name="splitMode">the split mode.</param>
        /// <returns>The arrays of output image accessors.</returns>
        protected override ImageAccessorCollection[] GetOutputSubsetImageAccessors(ImageSubsetSplitMode splitMode)
        {
            return base.GetOutputSubsetImageAccessors(ImageSubsetSplitMode.Tile);
        }

        /// <summary>
        /// Performs work on image accessor arrays.
        /// </summary>
        /// <param name="inputImageAccessorArray">The input image accessor array.</param>
        /// <param name="outputImageAccessorArray">The output image accessor array.</param>
        protected override void ExecuteImageAccessorArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            // With a region of interest the split is always Tile; otherwise the configured mode
            // (SlicePane by default) applies.
            var splitMode = RoiBounds != null ? ImageSubsetSplitMode.Tile : ImageAccessorSplitMode;
            // In SlicePane mode each slice becomes a collection, so the weight is divided by SizeM
            // as well. Example: TotalLoopCount 2 and SizeM 5 give 1/(2*5) = 0.1 per collection; in
            // Tile mode it is 1/2.
            globalWeights = 1.0 / (TotalLoopCount * (splitMode == ImageSubsetSplitMode.SlicePane ? inputImageAccessorArray[0].Bounds.SizeM : 1));
            var inCollections = inputImageAccessorArray[0].GetImageAccessorCollection(splitMode, ProcessingDimension);
            var outCollections = outputImageAccessorArray[0].GetImageAccessorCollection(splitMode, ProcessingDimension);
            // Executer is passed as the callback so every collection pair runs through the
            // composer.
            ImageExtensions.ExecuteImageAccessorCollection(inCollections, outCollections, Executer);
        }

        /// <summary>
        /// Performs operations on 2d images.
        /// </summary>
        /// <param name="input">The input 2d image.</param>
        /// <param name="output">The output 2d image.</param>
        /// <param name="tileContext">The function tile context.</param>
        protected override void Execute2d(Image2d input, Image2d output, TileContext tileContext)
        {
            // The output takes its layout from the input before the primitive writes into it.
            output.InitializeFrom(input);

            var primitive2d = Get2dPrimitive();
            // The execute site is attached only for this call and detached afterwards. The
            // primitive is local and discarded after the call.
            primitive2d.ExecuteSite = ExecuteSite;
            primitive2d.Execute(input, output);
            primitive2d.ExecuteSite = null;
        }

        /// <summary>
        /// Performs operations on 3d images.
        /// </summary>
        /// <param name="input">The input 3d image.</param>
        /// <param name="output">The output 3d image.</param>
        /// <param name="blockContext">The function block context.</param>
        protected override void Execute3d(Image3d input, Image3d output, BlockContext blockContext)
        {
            output.InitializeFrom(input);

            var primitive3d = Get3dPrimitive();
            primitive3d.ExecuteSite = ExecuteSite;
            primitive3d.Execute(input, output);
            primitive3d.ExecuteSite = null;
        }

        #region Helpers

        /// <summary>
        /// Gets the image processing primitive based on ImageDimensions.
        /// </summary>
        /// <returns>The image processing primitive.</returns>
        protected override ImageProcessingPrimitive GetPrimitive()
        {
            // The same flag decides the dimensionality used by the base pipeline through this
            // method.
            if (IsMultiDimensional) { return Get3dPrimitive(); }
            return Get2dPrimitive();
        }

        /// <summary>
        /// Gets the 2d primitive.
        /// </summary>
        /// <returns></returns>
        private Rank2d Get2dPrimitive()
        {
            var imageAccessorC = CurrentImageAccessor;
            // Without a current accessor, bounds stays null and the configured sizes pass through
            // unclamped.
            var bounds = imageAccessorC != null ? ImageExtensions.GetCorrectBounds(imageAccessorC, true, true) : null;

            // Each axis is capped at the tile's extent and the rank becomes 0-based. Example: tile
            // width 2, KernelSizeX 5, RankValue 3 give KernelSizeX 2 and RankValue 2.
            var primitive2d = new Rank2d(UseCPP)
                {
                    KernelSizeX = bounds != null ? Math.Min(bounds.SizeX, this.KernelSizeX) : this.KernelSizeX,
                    KernelSizeY = bounds != null ? Math.Min(bounds.SizeY, this.KernelSizeY) : this.KernelSizeY,
                    RankValue = RankValue - 1
                };
            return primitive2d;
        }

        /// <summary>
        /// Gets the 3d primitive.
        /// </summary>
        /// <returns></returns>
        private Rank3d Get3dPrimitive()
        {
            var imageAccessorC = CurrentImageAccessor;
            var bounds = imageAccessorC != null ? ImageExtensions.GetCorrectBounds(imageAccessorC, true, true) : null;

            // The third kernel size is capped by the accessor's size along UsedImageDimension, the
            // axis used as the third processing dimension.
            var primitive3d = new Rank3d
                {
                    KernelSizeX = bounds != null ? Math.Min(bounds.SizeX, this.KernelSizeX) : this.KernelSizeX,
                    KernelSizeY = bounds != null ? Math.Min(bounds.SizeY, this.KernelSizeY) : this.KernelSizeY,
                    KernelSizeZ = bounds != null ? Math.Min(bounds.GetSize(UsedImageDimension), this.KernelSize3rd) : this.KernelSize3rd,
                    RankValue = RankValue - 1
                };
            return primitive3d;
        }

        private void Executer(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            // Calling base.ExecuteImageAccessorArray rather than this override avoids re-entering
            // the collection split, so each collection is processed once under its weight.
            composer.ExecuteDelegateFunction(base.ExecuteImageAccessorArray, inputImageAccessorArray, outputImageAccessorArray, globalWeights);
        }
        #endregion

        #region UI/Metadata

        /// <summary>
        /// Updates sizes of the metadata.
        /// </summary>
        private void UpdateKernelSizeMetadata()
        {
            // With no input, the maxima keep their previous values.
            if (Input != null)
            {
                SubsetBounds bounds = Input.Bounds.Clone();
                Metadata.GetValueMetadata<RangeMetadata>("KernelSizeX").Maximum = bounds.SizeX;
                Metadata.GetValueMetadata<RangeMetadata>("KernelSizeY").Maximum = bounds.SizeY;
                Metadata.GetValueMetadata<RangeMetadata>("KernelSize3rd").Maximum = bounds.GetSize(UsedImageDimension);

                // KernelSize sets every axis, so its maximum is the smallest relevant extent.
                // Example: 512 x 256 with 40 along the used dimension gives 40. The third extent
                // is only considered when UsedImageDimension is non-zero.
                int maxSize = Math.Min(bounds.SizeX, bounds.SizeY);
                if (UsedImageDimension != 0)
                {
                    maxSize = Math.Min(maxSize, bounds.GetSize(UsedImageDimension));
                }
                Metadata.GetValueMetadata<RangeMetadata>("KernelSize").Maximum = maxSize;
            }
            // The third kernel size is shown only when a third processing dimension applies.
            Metadata["KernelSize3rd"].Visibility = Dimension3rd != ThirdProcessingDimension.NotApplicable ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Updates rank ui.
        /// </summary>
        private void UpdateRankUI()
        {
            var rangeInfo = Metadata.GetValueMetadata<RangeMetadata>("RankValue");
            // The current channel index is saved because the loop switches it to read and clamp
            // each channel's values, and it is restored at the end.
            var channelIndex = MultiChannelParameterIndex;
            // Starting at 1 keeps the rank maximum at least 1 even when there are no channels.
            int maxRank = 1;
            for (int i = 0; i < MultiChannelCount; i++)
            {
                MultiChannelParameterIndex = i;
                var document = Input as ImageDocument;
                // Stored sizes are clamped to the document bounds only when the input is an
                // ImageDocument. These setters write back into each channel's parameters.
                if (document != null)
                {
                    KernelSizeX = Math.Min(document.Bounds.SizeX, KernelSizeX);
                    KernelSizeY = Math.Min(document.Bounds.SizeY, KernelSizeY);
                    KernelSize3rd = Math.Min(document.Bounds.GetSize(UsedImageDimension), KernelSize3rd);
                }

                // Kernel volume for this channel, including the third size only when a third
                // dimension applies. Example: channel 0 at 3x3 gives 9 and channel 1 at 5x5x3
                // gives 75, so the maximum becomes 75.
                int iMax = KernelSizeX * KernelSizeY * (Dimension3rd != ThirdProcessingDimension.NotApplicable ? KernelSize3rd : 1);
                if (iMax > maxRank) { maxRank = iMax; }
            }
            MultiChannelParameterIndex = channelIndex;
            rangeInfo.Maximum = maxRank;
        }
        #endregion
        #endregion
        #endregion
    }
}

/*
 * Computes a local variance over a box neighbourhood for 2D tiles or 3D blocks, with kernel sizes
 * and normalization kept per channel. Kernel sizes are limited twice: UpdateKernelSizeMetadata
 * caps the editable range at the image's extent, and Get2dPrimitive and Get3dPrimitive clamp each
 * kernel again to the bounds of the subset being processed. For integer input with Auto on any
 * channel, ExecuteCore runs two passes. The first gathers each channel's output range from the
 * primitives into normMin and normMax. The second rebuilds primitives in the scaling mode (-1) with those
 * ranges. Progress is scaled by a FunctionComposer that lives only for the duration of
 * ExecuteCore.
 */
using System;
using System.Windows;

using Zenlelio.Micro;
using CyriTix;
using CyriTix.Primitives;
using CyriTix.View;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Processing.Reflection;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Tiles and blocks are forced to multi-tile, with per-frame subset splitting by default; the
    /// accessor overrides below still request PageInBox.
    /// </summary>
    [Function("LocalVariance", "Determines the local (pixelwise) variance in an image, given a neighbourhood specified by the kernel sizes.")]
    [PreviewProvider(typeof(ImagePyramidPreviewProvider))]
    public class LocalVariance : MultiDimensionalIPFunction1In1Out
    {
        private const string NormalizationLiteral = "Normalization";

        private const string KernelSizeLiteral = "KernelSize";
        private const string KernelSizeXLiteral = "KernelSizeX";
        private const string KernelSizeYLiteral = "KernelSizeY";
        private const string KernelSize3rdLiteral = "KernelSize3rd";
        /// <summary>
        /// Progress share per subset, set in ExecuteImageAccessorArray and read by Executer.
        /// </summary>
        private double globalWeights;
        
        /// <summary>
        /// Non-null only while ExecuteCore runs; GetProgressInfo checks for this.
        /// </summary>
        private FunctionComposer composer;
        /// <summary>
        /// Running per-channel extremes of the primitives' results, gathered in pass 0 and fed back
        /// in pass 1; indexed by MultiChannelParameterIndex.
        /// </summary>
        private float[] normMin;
        private float[] normMax;
        /// <summary>
        /// 0 during the first or only pass, 1 during the second.
        /// </summary>
        private int pass;

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalVariance"/> class.
        /// </summary>
        public LocalVariance()
        {
            TileMode = Image2dTileMode.ForceMultiTile;
            BlockMode = Image3dTileMode.ForceMultiTile;

            // The combined size ranges from 3 to 255 in steps of 2, while each axis may go down to
            // 1; all default to 3. UpdateKernelSizeMetadata later lowers the maxima to the image's
            // extent.
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata(KernelSizeLiteral, new RangeMetadata(3, 255, 2), 3));
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata(KernelSizeXLiteral, new RangeMetadata(1, 255, 2), 3));
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata(KernelSizeYLiteral, new RangeMetadata(1, 255, 2), 3));
            MetadataAdd3rd(KernelSize3rdLiteral, new RangeMetadata(1, 255, 2), 3, true);
            // Only Clip and Auto are offered, the same two values the Normalization setter
            // accepts.
            var meta = new MetadataListItemCollection(
                NormalizeMode.Clip, string.Format("@{0}_{1}|{1}", NormalizationLiteral, "Clip"),
                NormalizeMode.Auto, string.Format("@{0}_{1}|{1}", NormalizationLiteral, "Auto"));
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata(NormalizationLiteral, meta, NormalizeMode.Auto));

            Metadata[KernelSizeXLiteral].ShowAll = ShowAllMode.ShowNever;
            Metadata[KernelSizeYLiteral].ShowAll = ShowAllMode.ShowNever;
            Metadata[KernelSize3rdLiteral].ShowAll = ShowAllMode.ShowNever;
            Metadata[KernelSizeLiteral].ShowAll = ShowAllMode.ShowAlways;

            ImageAccessorSplitMode = ImageSubsetSplitMode.Frame;
        }


        #region Function Properties

        [FunctionPropertyAttribute(FunctionPropertyCategories.Parameter)]
        public int KernelSize
        {
            // KernelSize has no storage of its own: reading returns the X size, so after Y is set
            // separately the value read may differ from Y.
            get { return (int)GetCurrentChannelParameterValue(KernelSizeXLiteral); }
            set
            {
                SetCurrentChannelParameterValue(KernelSizeXLiteral, value);
                SetCurrentChannelParameterValue(KernelSizeYLiteral, value);

                // The third axis follows only when a third processing dimension is active;
                // otherwise its stored size keeps its earlier value.
                if (Dimension3rd != ThirdProcessingDimension.None)
                    SetCurrentChannelParameterValue(KernelSize3rdLiteral, value);
            }
        }


        [FunctionPropertyAttribute(FunctionPropertyCategories.Parameter)]
        [ScalesWithAttribute(ImageDimension.X)]
        public int KernelSizeX
        {
            get { return (int)GetCurrentChannelParameterValue(KernelSizeXLiteral); }
            set
            {
                SetCurrentChannelParameterValue(KernelSizeXLiteral, value);
            }
        }

        [FunctionPropertyAttribute(FunctionPropertyCategories.Parameter)]
        [ScalesWithAttribute(ImageDimension.Y)]
        public int KernelSizeY
        {
            get { return (int)GetCurrentChannelParameterValue(KernelSizeYLiteral); }
            set
            {
                SetCurrentChannelParameterValue(KernelSizeYLiteral, value);
            }
        }

        [FunctionPropertyAttribute(FunctionPropertyCategories.Parameter)]
        public int KernelSize3rd
        {
            get { return (int)GetCurrentChannelParameterValue(KernelSize3rdLiteral); }
            set
            {
                SetCurrentChannelParameterValue(KernelSize3rdLiteral, value);
            }
        }

        [FunctionPropertyAttribute(FunctionPropertyCategories.Parameter)]
        public NormalizeMode Normalization
        {
            get { return (NormalizeMode)GetCurrentChannelParameterValue(NormalizationLiteral); }
            set
            {
                // Any other mode is rejected here; the primitives still receive the scaling mode (-1) in pass 1
                // because that value is passed to their constructors directly, not through this
                // setter.
                if (value != NormalizeMode.Clip && value != NormalizeMode.Auto)
                    throw new ArgumentException("Invalid normalization mode.");

                SetCurrentChannelParameterValue(NormalizationLiteral, value);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// One Auto channel is enough to switch the whole run to two passes.
        /// </summary>
        private bool IsAnyChannelNormAuto
        {
            get
            {
                for (int idx = 0; idx < MultiChannelCount; ++idx)
                {
                    var normalisationLocal = (NormalizeMode)GetChannelParameterValue(NormalizationLiteral, idx);
                    if (normalisationLocal == NormalizeMode.Auto)
                        return true;
                }
                return false;
            }
        }

        #endregion

        #region Public methods

        public override void UpdateMetadata()
        {
            base.UpdateMetadata();
            
            UpdateKernelSizeMetadata();
        }

        #endregion

        #region Overrides

        public override bool HasMultiChannelPropertiesOverride()
        {
            return true;
        }

        public override ProgressInfo GetProgressInfo()
        {
            // Reading the field once into a local keeps the check and the call on the same object
            // even if ExecuteCore clears it meanwhile.
            var tmpComposer = this.composer;
            var baseFunc = base.GetProgressInfo();
            return tmpComposer != null ? tmpComposer.GetProgressInfo(baseFunc) : baseFunc;
        }

        protected override void ChangeDisplaySetting(DisplaySetting displaySetting)
        {
            base.ChangeDisplaySetting(displaySetting);

            for (int idx = 0; idx < displaySetting.Channels.Count; ++idx)
            {
                // When there are more display channels than parameter channels, the extra ones use
                // the last parameter channel.
                var channel = Math.Min(idx, MultiChannelCount - 1);
                var normalize = (NormalizeMode)GetChannelParameterValue(NormalizationLiteral, channel);
                var channelProcessingMode = (ChannelProcessingMode)GetChannelParameterValue("ChannelProcessingMode", channel);
                
                // Auto output of singly processed channels is shown with a 0 to 1 display range.
                if (normalize == NormalizeMode.Auto && channelProcessingMode == ChannelProcessingMode.Single) 
                    displaySetting.Channels[idx].Reset(0.0, 1.0);
            }
        }

        protected override ImageAccessorCollection[] GetInputSubsetImageAccessors(ImageSubsetSplitMode splitMode)
        {
            // Always PageInBox, whatever split mode is requested.
            return base.GetInputSubsetImageAccessors(ImageSubsetSplitMode.PageInBox);
        }

        protected override ImageAccessorCollection[] GetOutputSubsetImageAccessors(ImageSubsetSplitMode splitMode)
        {
            return base.GetOutputSubsetImageAccessors(ImageSubsetSplitMode.PageInBox);
        }

        protected override void ExecuteCore()
        {
            this.composer = new FunctionComposer(this);
            try
            {
                this.pass = 0;
                this.normMin = new float[MultiChannelCount];
                this.normMax = new float[MultiChannelCount];

                // Start each range at the opposite extremes so the first reported value sets both
                // ends.
                if (IsAnyChannelNormAuto && PixelHelper.GetIsInteger(Input.PixelType))
                {
                    for (var i = 0; i < normMin.Length; i++)
                    {
                        normMin[i] = float.MaxValue;
                        normMax[i] = float.MinValue;
                    }
                    // Pass 0 writes output for every channel and fills the ranges; pass 1 then
                    // redoes only the Auto channels.
                    base.ExecuteCore();
                    this.pass = 1;
                }

                base.ExecuteCore();
            }
            finally
            {
                this.composer = null;
            }
        }

        protected override void ExecuteImageAccessorArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            // Non-Auto channels are final after pass 0, so pass 1 skips them.
            if (Normalization != NormalizeMode.Auto && pass == 1)
                return;

            var splitMode = RoiBounds != null ? ImageSubsetSplitMode.PageInBox : ImageAccessorSplitMode;

            // Example: 2 loops with per-frame splitting over 5 M planes give each subset 1/10;
            // with a region of interest the split is PageInBox and the weight is 1/2.
            this.globalWeights = 1d / (TotalLoopCount * (splitMode == ImageSubsetSplitMode.Frame ? inputImageAccessorArray[0].Bounds.SizeM : 1));

            var inputImageAccessorCollection = inputImageAccessorArray[0].GetImageAccessorCollection(splitMode, ProcessingDimension);
            var outputImageAccessorCollection = outputImageAccessorArray[0].GetImageAccessorCollection(splitMode, ProcessingDimension);

            ImageExtensions.ExecuteImageAccessorCollection(inputImageAccessorCollection, outputImageAccessorCollection, Executer);
        }

        protected override void Execute2d(Image2d input, Image2d output, TileContext tileContext)
        {
            output.InitializeFrom(input);
            var primitive = Get2dPrimitive();
            primitive.ExecuteSite = base.ExecuteSite;
            primitive.Execute(input, output);
            primitive.ExecuteSite = null;
            // Widen the channel's range by the extremes this tile reported.
            normMax[MultiChannelParameterIndex] = Math.Max(normMax[MultiChannelParameterIndex], primitive.NormMax);
            normMin[MultiChannelParameterIndex] = Math.Min(normMin[MultiChannelParameterIndex], primitive.NormMin);
        }
         
        protected override void Execute3d(Image3d input, Image3d output, BlockContext blockContext)
        {
            output.InitializeFrom(input);
            var primitive = Get3dPrimitive();
            primitive.ExecuteSite = base.ExecuteSite;
            primitive.Execute(input, output);
            primitive.ExecuteSite = null;
            normMax[MultiChannelParameterIndex] = Math.Max(normMax[MultiChannelParameterIndex], primitive.NormMax);
            normMin[MultiChannelParameterIndex] = Math.Min(normMin[MultiChannelParameterIndex], primitive.NormMin);
        }

        protected override ImageProcessingPrimitive GetPrimitive()
        {
            // The 3D primitive is used whenever IsMultiDimensional is set.
            if (IsMultiDimensional)
                return Get3dPrimitive();

            return Get2dPrimitive();
        }

        #endregion

        private void Executer(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            // Auto channels may run in both passes, so each pass counts half the weight.
            var globalWeight = Normalization == NormalizeMode.Auto && PixelHelper.GetIsInteger(Input.PixelType) ? globalWeights / 2 : globalWeights;
            this.composer.ExecuteDelegateFunction(base.ExecuteImageAccessorArray, inputImageAccessorArray, outputImageAccessorArray, globalWeight);
        }

        private void UpdateKernelSizeMetadata()
        {
            if (Input != null)
            {
                var bounds = Input.Bounds.Clone();

                // Each per-axis maximum is the image's extent along that axis; the third axis uses
                // the extent along UsedImageDimension.
                Metadata.GetValueMetadata<RangeMetadata>(KernelSizeXLiteral).Maximum = bounds.SizeX;
                Metadata.GetValueMetadata<RangeMetadata>(KernelSizeYLiteral).Maximum = bounds.SizeY;
                Metadata.GetValueMetadata<RangeMetadata>(KernelSize3rdLiteral).Maximum = bounds.GetSize(this.UsedImageDimension);

                // The combined size sets every axis, so its maximum is the smallest extent: a 512
                // by 256 image with 40 planes along the used dimension gives 40.
                var max = Math.Min(bounds.SizeX, bounds.SizeY);

                if (this.UsedImageDimension != ImageDimension.None)
                    max = Math.Min(max, bounds.GetSize(this.UsedImageDimension));

                Metadata.GetValueMetadata<RangeMetadata>(KernelSizeLiteral).Maximum = max;

                // Normalization is shown only for integer pixels. The stored mode is left as it
                // is, so a float image keeps Auto if it was chosen, but it gets only one pass.
                Metadata[NormalizationLiteral].Visibility = PixelHelper.GetIsInteger(Input.PixelType) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private LocalVariance2d Get2dPrimitive()
        {
            // Bounds of the subset being processed; when no accessor is current, the kernel sizes
            // pass through unclamped.
            var bounds = CurrentImageAccessor != null ? CurrentImageAccessor.GetCorrectBounds(true, true) : null;

            var normOffset = float.MinValue;
            var normScale = float.MaxValue;
            var index = MultiChannelParameterIndex;
            // Outside the arrays the extremes stay as defaults; otherwise normOffset holds the
            // channel's maximum and normScale its minimum.
            if (index >= 0 && normMax.Length > index)
            {
                normOffset = normMax[index];
                normScale = normMin[index];
            }

            // Pass 1 forces the scaling mode (-1) with the gathered range. Kernel sizes are clamped to the
            // subset: a KernelSizeX of 15 on a tile 10 pixels wide becomes 10.
            var p = new LocalVariance2d(pass == 0 ? Normalization : (NormalizeMode)(-1))
                {
                    NormMax = normOffset, 
                    NormMin = normScale,
                    KernelSizeX = bounds != null ? Math.Min(bounds.SizeX, KernelSizeX) : KernelSizeX,
                    KernelSizeY = bounds != null ? Math.Min(bounds.SizeY, KernelSizeY) : KernelSizeY,
                };

            return p;
        }

        private LocalVariance3d Get3dPrimitive()
        {
            // Same bounds lookup as the 2D case; a null accessor leaves all three sizes unclamped.
            var bounds = CurrentImageAccessor != null ? CurrentImageAccessor.GetCorrectBounds(true, true) : null;

            var normOffset = float.MinValue;
            var normScale = float.MaxValue;
            var index = MultiChannelParameterIndex;
            if (index >= 0 && normMax.Length > index)
            {
                normOffset = normMax[index];
                normScale = normMin[index];
            }

            // Pass 1 forces the scaling mode (-1) so the primitive applies the gathered range rather than finding
            // its own.
            var p = new LocalVariance3d(pass == 0 ? Normalization : (NormalizeMode)(-1))
            {
                NormMax = normOffset, 
                NormMin = normScale,
                KernelSizeX = bounds != null ? Math.Min(bounds.SizeX, KernelSizeX) : KernelSizeX,
                KernelSizeY = bounds != null ? Math.Min(bounds.SizeY, KernelSizeY) : KernelSizeY,
                KernelSizeZ = bounds != null ? Math.Min(bounds.GetSize(this.UsedImageDimension), KernelSize3rd) : KernelSize3rd
            };

            return p;
        }
    }
}

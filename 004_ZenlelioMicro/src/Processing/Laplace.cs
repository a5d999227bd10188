/*
 * Runs a Laplace second-derivative filter over 2D tiles or 3D blocks, building one primitive per
 * piece, with the normalization mode kept per channel. When any channel uses Auto and the input
 * has integer pixels, ExecuteCore runs the whole pipeline twice. In the first pass each primitive
 * normalizes by itself, and the range it reports is folded into normMin and normMax. The second
 * pass builds primitives in the scaling mode (-1) from those ranges. Progress goes through a
 * FunctionComposer that exists only while ExecuteCore runs.
 */
using System;
using System.Linq;
using System.Windows;

using Zenlelio.Micro;
using CyriTix;
using CyriTix.Primitives;
using CyriTix.View;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Tiles and blocks are forced to multi-tile and subsets split per frame by default, though the
    /// accessor overrides below always ask the base for PageInBox.
    /// </summary>
    [Function("Laplace", "Performs a Laplace filter which is a second derivative operator.")]
    public class Laplace : MultiDimensionalIPFunction1In1Out
    {
        private const string NormalizationLiteral = "Normalization";
        /// <summary>
        /// Progress share of one executed subset, recomputed in ExecuteImageAccessorArray and read
        /// by Executer.
        /// </summary>
        private double globalWeights;

        /// <summary>
        /// Created at the start of ExecuteCore and cleared in its finally block, so outside a run
        /// GetProgressInfo falls back to the base progress.
        /// </summary>
        private FunctionComposer composer;
        /// <summary>
        /// Per-channel running minimum and maximum of the values reported by the primitives,
        /// indexed by MultiChannelParameterIndex and reallocated on every run.
        /// </summary>
        private float[] normMin;
        private float[] normMax;
        /// <summary>
        /// 0 during the first or only pass, 1 during the second pass that applies the gathered
        /// ranges.
        /// </summary>
        private int pass;

        /// <summary>
        /// Initializes a new instance of the <see cref="Laplace"/> class.
        /// </summary>
        public Laplace()
        {
            TileMode = Image2dTileMode.ForceMultiTile;
            BlockMode = Image3dTileMode.ForceMultiTile;

            // Auto is the default for every channel; UpdateNormalizationMetadata replaces it with
            // Clip when the input is not integer.
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata(NormalizationLiteral, MetadataListItemCollection.ForEnum(typeof(NormalizeMode), NormalizationLiteral), NormalizeMode.Auto));

            ImageAccessorSplitMode = ImageSubsetSplitMode.Frame;
        }


        #region Function Properties

        [FunctionPropertyAttribute(FunctionPropertyCategories.Parameter)]
        public NormalizeMode Normalization
        {
            get { return (NormalizeMode)GetCurrentChannelParameterValue(NormalizationLiteral); }
            set { SetCurrentChannelParameterValue(NormalizationLiteral, value); }
        }
        
        /// <summary>
        /// A single value for all channels, passed unchanged to every primitive.
        /// </summary>
        public bool LaplaceOfLaplace { get; set; }

        #endregion

        #region Properties

        /// <summary>
        /// One Auto channel is enough to make ExecuteCore run a second pass.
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
            
            UpdateNormalizationMetadata();
        }

        #endregion

        #region Overrides

        public override bool HasMultiChannelPropertiesOverride()
        {
            return true;
        }

        public override ProgressInfo GetProgressInfo()
        {
            // Reading the field once into a local keeps the null check and the call on the same
            // object even if ExecuteCore clears the field in between.
            var tmpComposer = this.composer;
            var baseFunc = base.GetProgressInfo();
            return tmpComposer != null ? tmpComposer.GetProgressInfo(baseFunc) : baseFunc;
        }

        protected override void ChangeDisplaySetting(DisplaySetting displaySetting)
        {
            base.ChangeDisplaySetting(displaySetting);

            for (int idx = 0; idx < displaySetting.Channels.Count; ++idx)
            {
                // Display channels beyond the parameter channels reuse the last one: with three
                // display channels and one parameter channel, all three read channel 0.
                var channel = Math.Min(idx, MultiChannelCount - 1);
                var normalize = (NormalizeMode)GetChannelParameterValue(NormalizationLiteral, channel);
                var channelProcessingMode = (ChannelProcessingMode)GetChannelParameterValue("ChannelProcessingMode", channel);

                // Auto channels processed singly get a display range of 0 to 1.
                if (normalize == NormalizeMode.Auto && channelProcessingMode == ChannelProcessingMode.Single) 
                    displaySetting.Channels[idx].Reset(0.0, 1.0);
            }
        }

        protected override ImageAccessorCollection[] GetInputSubsetImageAccessors(ImageSubsetSplitMode splitMode)
        {
            // The requested split mode is ignored here.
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

                // Two passes are needed only for integer input with Auto on some channel. The
                // range starts at the opposite extremes so the first reported value sets both
                // ends.
                if (IsAnyChannelNormAuto && PixelHelper.GetIsInteger(Input.PixelType))
                {
                    for (var i = 0; i < normMin.Length; i++)
                    {
                        normMin[i] = float.MaxValue;
                        normMax[i] = float.MinValue;
                    }
                    // Pass 0 writes output for every channel and gathers the ranges.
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
            // Channels not in Auto already have their final output from pass 0, so pass 1 leaves
            // them untouched.
            if (Normalization != NormalizeMode.Auto && pass == 1)
                return;

            var splitMode = RoiBounds != null ? ImageSubsetSplitMode.PageInBox : ImageAccessorSplitMode;

            // Example: 4 loops with per-frame splitting over 3 M planes give each subset 1/12;
            // with a region of interest the split is PageInBox and the weight is 1/4.
            this.globalWeights = 1d / (TotalLoopCount * (splitMode == ImageSubsetSplitMode.Frame ? inputImageAccessorArray[0].Bounds.SizeM : 1));

            var inputImageAccessorCollection = inputImageAccessorArray[0].GetImageAccessorCollection(splitMode, ProcessingDimension);
            var outputImageAccessorCollection = outputImageAccessorArray[0].GetImageAccessorCollection(splitMode, ProcessingDimension);

            ImageExtensions.ExecuteImageAccessorCollection(inputImageAccessorCollection, outputImageAccessorCollection, Executer);
        }

        protected override void Execute2d(Image2d input, Image2d output, TileContext tileContext)
        {
            output.InitializeFrom(input);
            var primitive = (Laplace2d)GetPrimitive();
            primitive.ExecuteSite = base.ExecuteSite;
            primitive.Execute(input, output);
            primitive.ExecuteSite = null;
            // Widen the channel's range by this tile's extremes; only the extremes are kept, so
            // the order in which tiles arrive does not change the result.
            normMax[MultiChannelParameterIndex] = Math.Max(normMax[MultiChannelParameterIndex], primitive.NormMax);
            normMin[MultiChannelParameterIndex] = Math.Min(normMin[MultiChannelParameterIndex], primitive.NormMin);
        }

        protected override void Execute3d(Image3d input, Image3d output, BlockContext blockContext)
        {
            output.InitializeFrom(input);
            var primitive = (Laplace3d)GetPrimitive();
            primitive.ExecuteSite = base.ExecuteSite;
            primitive.Execute(input, output);
            primitive.ExecuteSite = null;
            normMax[MultiChannelParameterIndex] = Math.Max(normMax[MultiChannelParameterIndex], primitive.NormMax);
            normMin[MultiChannelParameterIndex] = Math.Min(normMin[MultiChannelParameterIndex], primitive.NormMin);
        }

        protected override ImageProcessingPrimitive GetPrimitive()
        {
            // Pass 1 switches to the scaling mode (-1) so the primitive applies the range gathered before instead
            // of computing its own.
            var norm = this.pass == 0 ? Normalization : (NormalizeMode)(-1);
            var normOffset = float.MinValue;
            var normScale = float.MaxValue;
            var index = MultiChannelParameterIndex;
            // Outside the arrays the extremes stay as defaults; otherwise normOffset carries the
            // channel's maximum and normScale its minimum, as assigned to NormMax and NormMin.
            if (index >= 0 && normMax.Length > index)
            {
                normOffset = normMax[index];
                normScale = normMin[index];
            }

            if (IsMultiDimensional)
                return new Laplace3d(norm) { LaplaceOfLaplace = LaplaceOfLaplace, NormMax = normOffset, NormMin = normScale };

            return new Laplace2d(norm) { LaplaceOfLaplace = LaplaceOfLaplace, NormMax = normOffset, NormMin = normScale };
        }

        #endregion

        private void Executer(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            // On the two-pass path Auto channels run in both passes, so each pass counts half:
            // 1/12 becomes 1/24.
            var globalWeight = Normalization == NormalizeMode.Auto ? globalWeights / 2 : globalWeights;
            this.composer.ExecuteDelegateFunction(base.ExecuteImageAccessorArray, inputImageAccessorArray, outputImageAccessorArray, globalWeight);
        }

        private void UpdateNormalizationMetadata()
        {
            // Without an input the pixel type is unknown, so the metadata stays as it is.
            if (Input == null)
                return;

            var normalizationMetadata = Metadata[NormalizationLiteral];

            if (PixelHelper.GetIsInteger(Input.PixelType))
            {
                normalizationMetadata.Visibility = Visibility.Visible;
            }
            else
            {
                // Non-integer input gets Clip on every channel and the choice is hidden, so Auto
                // and its second pass never apply to it.
                for (int idx = 0; idx < MultiChannelCount; ++idx)
                    SetChannelParameterValue(NormalizationLiteral, NormalizeMode.Clip, idx);
                normalizationMetadata.Visibility = Visibility.Collapsed;
            }
        }

    }
}

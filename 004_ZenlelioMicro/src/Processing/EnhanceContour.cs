/*
 * Enhances contours in 2D or 3D images by running an EnhanceContour2d or EnhanceContour3d
 * primitive per component, with per-channel Strength and normalisation settings. When any channel
 * asks for automatic normalisation on integer data, ExecuteCore runs the whole processing twice.
 * The first pass records, per channel, the smallest NormMin and largest NormMax reported by the
 * primitives. The second pass reruns only the Auto channels with the scaling mode (-1) and that range. The
 * pass counter, the range arrays and the composer are shared by these methods and are valid only
 * during ExecuteCore.
 */
#region Using Directives

using System;
using System.Linq;

using Zenlelio.Micro.Reflection;
using CyriTix;
using CyriTix.View;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;

#endregion Using Directives

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// %EnhanceContour
    /// </summary>
    [Function("EnhanceContour", "Contour enhancement by using a shifted Laplacian operator which is deemed the inverse model of Gaussian blur.")]
    public class EnhanceContour : MultiDimensionalIPFunction1In1Out
    {

        #region Constants

        private const string StrenghtLiteral = "Strength";

        private const string NormalizationLiteral = "Normalization";

        #endregion Constants

        /// <summary>
        /// This is the progress share per accessor. ExecuteImageAccessorArray sets it, and Executer
        /// halves it for Auto channels because they run twice.
        /// </summary>
        private double globalWeights;
        private ImageProcessingFunction.FunctionComposer composer;

        /// <summary>
        /// Holds the per-channel range gathered over all tiles or blocks during the first pass.
        /// ExecuteCore sizes the arrays, and they are indexed by MultiChannelParameterIndex.
        /// </summary>
        private float[] normMin;
        private float[] normMax;

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="EnhanceContour"/> class.
        /// </summary>
        public EnhanceContour()
        {
            // Only for 2D and 3D
            this.TileMode = Image2dTileMode.ShrinkOnBorder;
            this.BlockMode = Image3dTileMode.ShrinkOnBorder;

            // Strength ranges from 1 to 32 in steps of 1, with default 3.
            this.Metadata.Add(new ImageProcessingFunctionPropertyMetadata(
                StrenghtLiteral,
                new RangeMetadata(1, 32, 1),
                3));

            // The normalisation choices come from the NormalizeMode enum, with default None.
            // UpdateNormalizationMetadata hides them for non-integer input.
            this.Metadata.Add(new ImageProcessingFunctionPropertyMetadata(
                NormalizationLiteral,
                MetadataListItemCollection.ForEnum(typeof(NormalizeMode), NormalizationLiteral),
                NormalizeMode.None));

            this.ImageAccessorSplitMode = ImageSubsetSplitMode.ByComponents;
        }
        #endregion Constructors and Destructors

        #region Public Properties
        /// <summary>
        /// Gets or sets the normalization.
        /// </summary>
        /// <value>
        /// The normalization.
        /// </value>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public NormalizeMode Normalization
        {
            get { return (NormalizeMode)this.GetCurrentChannelParameterValue(NormalizationLiteral); }

            set { this.SetCurrentChannelParameterValue(NormalizationLiteral, value); }
        }

        /// <summary>
        /// Gets or sets the strength.
        /// </summary>
        /// <value>
        /// The strength.
        /// </value>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public int Strength
        {
            get { return (int)this.GetCurrentChannelParameterValue(StrenghtLiteral); }

            set { this.SetCurrentChannelParameterValue(StrenghtLiteral, value); }
        }

        private bool IsAnyChannelNormAuto
        {
            get
            {
                // Returns true as soon as one channel's own setting is Auto; with zero channels
                // the result is false.
                for (int i = 0; i < MultiChannelCount; i++)
                {
                    NormalizeMode mode = (NormalizeMode)GetChannelParameterValue(NormalizationLiteral, i);
                    if (mode == NormalizeMode.Auto)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        #endregion Public Properties

        #region Public Methods

        public override void UpdateMetadata()
        {
            base.UpdateMetadata();
            // Runs after the base update so that visibility and channel values follow the current
            // input.
            this.UpdateNormalizationMetadata();
        }

        #endregion Public Methods

        public override bool HasMultiChannelPropertiesOverride()
        {
            return true;
        }

        public override ProgressInfo GetProgressInfo()
        {
            // The field is read once into a local so that the check and the call use the same
            // composer, even if ExecuteCore clears it meanwhile.
            FunctionComposer composer = this.composer;
            ProgressInfo progressInfo = base.GetProgressInfo();
            if (composer != null) { return composer.GetProgressInfo(progressInfo); }
            return progressInfo;
        }

        /// <summary>
        /// Changes the display setting.
        /// </summary>
        /// <param name="displaySetting">The display setting.</param>
        protected override void ChangeDisplaySetting(DisplaySetting displaySetting)
        {
            base.ChangeDisplaySetting(displaySetting);

            for (int i = 0; i < displaySetting.Channels.Count; i++)
            {
                // Display channels beyond the parameter channels reuse the last channel's
                // settings. Example: one parameter channel and three display channels all read
                // index 0.
                int mcParIndex = Math.Min(i, MultiChannelCount - 1);
                NormalizeMode mode = (NormalizeMode)GetChannelParameterValue(NormalizationLiteral, mcParIndex);
                ChannelProcessingMode processingMode = (ChannelProcessingMode)GetChannelParameterValue("ChannelProcessingMode", mcParIndex);

                // A channel with Auto output under normalised channel processing has its display
                // range reset to 0 and 1.
                if (mode == NormalizeMode.Auto && processingMode == ChannelProcessingMode.Normalized)
                {
                    displaySetting.Channels[ i ].Reset(0.0, 1.0);
                }

            }
        }

        protected override ImageAccessorCollection[ ] GetInputSubsetImageAccessors(ImageSubsetSplitMode splitMode)
        {
            // Whole accessors are passed on, because ExecuteImageAccessorArray does its own
            // splitting.
            return base.GetInputSubsetImageAccessors(ImageSubsetSplitMode.None);
        }

        protected override ImageAccessorCollection[ ] GetOutputSubsetImageAccessors(ImageSubsetSplitMode splitMode)
        {
            return base.GetOutputSubsetImageAccessors(ImageSubsetSplitMode.None);
        }

        /// <summary>
        /// The value is 0 during a single pass or the gathering pass, and 1 during the second pass
        /// of automatic normalisation.
        /// </summary>
        int pass;

        protected override void ExecuteCore()
        {
            this.composer = new FunctionComposer(this);

            try
            {
                this.pass = 0;
                // One slot per channel. The slots stay at zero when no gathering pass runs.
                this.normMin = new float[ MultiChannelCount ];
                this.normMax = new float[ MultiChannelCount ];

                // The two-pass path is taken only for integer input with at least one Auto
                // channel; other input runs once.
                if (this.IsAnyChannelNormAuto && this.Input.PixelType.GetIsInteger())
                {
                    for (int i = 0; i < this.normMin.Length; i++)
                    {
                        // The extremes start inverted so that the first tile's Max and Min replace
                        // them.
                        this.normMin[ i ] = float.MaxValue;
                        this.normMax[ i ] = float.MinValue;
                    }

                    base.ExecuteCore();

                    // Example: with three channels and only channel 1 on Auto, there are two full
                    // runs, and in the second run channels 0 and 2 return early.
                    this.pass = 1;
                }

                base.ExecuteCore();
            }
            finally
            {
                // Cleared even when a pass throws, so GetProgressInfo falls back to the base
                // progress.
                this.composer = null;
            }
        }

        protected override void ExecuteImageAccessorArray(ImageAccessor[ ] inputImageAccessorArray, ImageAccessor[ ] outputImageAccessorArray)
        {
            // In the second pass only channels set to Auto are processed again. The others keep
            // the output written in the first pass.
            if (this.Normalization != NormalizeMode.Auto && this.pass == 1)
            {
                return;
            }

            // With a region of interest nothing is split; otherwise the configured mode, by
            // components after construction, applies.
            ImageSubsetSplitMode mode = (RoiBounds == null) ? ImageAccessorSplitMode : ImageSubsetSplitMode.None;
            // Example: TotalLoopCount 4 with SizeM 2 split by components gives 1/8 per component.
            this.globalWeights = 1.0 / (TotalLoopCount * ((mode == ImageSubsetSplitMode.ByComponents) ? inputImageAccessorArray[ 0 ].Bounds.SizeM : 1));

            var inputImageAccessorCollection = inputImageAccessorArray[ 0 ].GetImageAccessorCollection(mode, this.ProcessingDimension);
            var outputImageAccessorCollection = outputImageAccessorArray[ 0 ].GetImageAccessorCollection(mode, this.ProcessingDimension);

            ImageExtensions.ExecuteImageAccessorCollection(inputImageAccessorCollection, outputImageAccessorCollection, this.Executer);
        }

        /// <summary>
        /// Execute2d.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="output">The output.</param>
        /// <param name="tileContext">The tile context.</param>
        protected override void Execute2d(Image2d input, Image2d output, TileContext tileContext)
        {
            // The output starts as a copy of the input before the primitive runs on it.
            output.InitializeFrom(input, Image2dInitializeModes.All);

            EnhanceContour2d contour2d = (EnhanceContour2d)this.GetPrimitive();
            contour2d.ExecuteSite = this.ExecuteSite;
            contour2d.Execute(input, output);
            contour2d.ExecuteSite = null;
            // Each tile widens the channel's running range instead of replacing it, so after the
            // first pass the arrays hold one range per channel over all tiles.
            int mcParIndex = this.MultiChannelParameterIndex;
            this.normMax[ mcParIndex ] = Math.Max(this.normMax[mcParIndex], contour2d.NormMax);
            this.normMin[ mcParIndex ] = Math.Min(this.normMin[mcParIndex], contour2d.NormMin);
        }

        /// <summary>
        /// Execute3d.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="output">The output.</param>
        /// <param name="blockContext">The block context.</param>
        protected override void Execute3d(Image3d input, Image3d output, BlockContext blockContext)
        {
            output.InitializeFrom(input, Image3dInitializeModes.All);

            EnhanceContour3d contour3d = (EnhanceContour3d)this.GetPrimitive();
            contour3d.ExecuteSite = this.ExecuteSite;
            contour3d.Execute(input, output);
            contour3d.ExecuteSite = null;
            int mcParIndex = this.MultiChannelParameterIndex;
            this.normMax[ mcParIndex ] = Math.Max(this.normMax[mcParIndex], contour3d.NormMax);
            this.normMin[ mcParIndex ] = Math.Min(this.normMin[mcParIndex], contour3d.NormMin);
        }

        protected override ImageProcessingPrimitive GetPrimitive()
        {
            // The first pass and every non-Auto channel use the channel's own mode. The second
            // pass of an Auto channel uses the scaling mode (-1) together with the gathered range.
            var normMode = (this.pass == 0 || this.Normalization != NormalizeMode.Auto) ? this.Normalization : (NormalizeMode)(-1);

            var normMinFloat = float.MinValue;
            var normMaxFloat = float.MaxValue;
            var mcParIndex = this.MultiChannelParameterIndex;
            // The two swaps cancel out: the primitive's NormMax receives this channel's normMax
            // and its NormMin receives normMin. Without a valid index, NormMax is float.MinValue
            // and NormMin is float.MaxValue, the same inverted start as in ExecuteCore.
            if (mcParIndex >= 0 && this.normMax.Length > mcParIndex)
            {
                normMinFloat = this.normMax[ mcParIndex ];
                normMaxFloat = this.normMin[ mcParIndex ];
            }

            // IsMultiDimensional selects the 3D primitive, which is what Execute3d casts to;
            // otherwise Execute2d casts to the 2D one.
            if (this.IsMultiDimensional)
            {
                return new EnhanceContour3d(normMode)
                {
                    NormMax = normMinFloat,
                    NormMin = normMaxFloat,
                    Strength = this.Strength,
                };
            }

            return new EnhanceContour2d(normMode)
            {
                NormMax = normMinFloat,
                NormMin = normMaxFloat,
                Strength = this.Strength,
            };
        }

        private void Executer(ImageAccessor[ ] inputImageAccessorArray, ImageAccessor[ ] outputImageAccessorArray)
        {
            // Auto channels get half the share per pass, so their two passes add up to a full
            // share.
            double progWeight = (this.Normalization == NormalizeMode.Auto) ? this.globalWeights / 2 : this.globalWeights;
            this.composer.ExecuteDelegateFunction(base.ExecuteImageAccessorArray, inputImageAccessorArray, outputImageAccessorArray, progWeight);
        }

        private void UpdateNormalizationMetadata()
        {
            var normMd = this.Metadata[ NormalizationLiteral ];

            // Only for integer values
            if (this.Input == null || this.Input.PixelType.GetIsInteger())
            {
                // With no input the choice stays visible, since the pixel type is not yet known.
                normMd.Visibility = System.Windows.Visibility.Visible;
                return;
            }

            // Channels are reset to None only on the change from visible to collapsed, so repeated
            // updates do not overwrite the settings again.
            if (normMd.Visibility == System.Windows.Visibility.Visible)
            {
                for (int i = 0; i < this.MultiChannelCount; i++)
                {
                    this.SetChannelParameterValue(NormalizationLiteral, NormalizeMode.None, i);
                }

                normMd.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
    }
}

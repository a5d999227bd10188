/*
 * Applies a summed-gradient filter to each channel of an image, in 2D or 3D depending on
 * IsMultiDimensional. ExecuteCore runs the base block loop once, or twice when some channel uses
 * Auto normalization on integer pixels. The first run processes every channel and widens each
 * channel's normMin and normMax from the primitive's range in Execute2d or Execute3d. The second
 * run redoes only the Auto channels, with GetPrimitive handing the gathered range to a fresh
 * primitive. Accessors are always taken whole, and ExecuteImageAccessorArray splits them into
 * parts that Executer runs through the composer, which also feeds GetProgressInfo.
 */
using System;
using System.Windows;

using CyriTix;
using CyriTix.Primitives;
using CyriTix.View;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Processing.Reflection;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Performs a sum gradient filter.
    /// </summary>
    [Function("GradientSum", "Performs a sum gradient filter.")]
    public class GradientSum : MultiDimensionalIPFunction1In1Out
    {
        #region Constants & Fields

        private const string NormalizationLiteral = "Normalization";

        /// <summary>
        /// Share of overall progress for one part; set in ExecuteImageAccessorArray and read by
        /// Executer.
        /// </summary>
        private double globalWeights;

        /// <summary>
        /// Lowest and highest primitive output per channel, indexed by MultiChannelParameterIndex
        /// and recreated at the start of every ExecuteCore.
        /// </summary>
        private float[] normMin;
        private float[] normMax;

        /// <summary>
        /// Non-null only while ExecuteCore runs, so GetProgressInfo otherwise falls back to the
        /// base progress.
        /// </summary>
        private ImageProcessingFunction.FunctionComposer composer;       

        /// <summary>
        /// 0 during the first run of the block loop and 1 during the Auto-only rerun; GetPrimitive
        /// and ExecuteImageAccessorArray branch on it.
        /// </summary>
        private int pass;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="GradientSum"/> class.
        /// </summary>
        public GradientSum()
        {
            TileMode = Image2dTileMode.Region;
            BlockMode = Image3dTileMode.LookAhead;

            // Only Clip and Auto are offered, matching the check in the Normalization setter, and
            // Clip is the default.
            MetadataListItemCollection normalizationMetaData = MetadataListItemCollection.FromValueTextLocalizeTriples(
                 NormalizeMode.Clip, "Clip", "Normalization_Clip",
                 NormalizeMode.Auto, "Auto", "Normalization_Auto");

            this.Metadata.Add(new ImageProcessingFunctionPropertyMetadata(
                NormalizationLiteral, 
                normalizationMetaData,
                NormalizeMode.Clip,
            ShowAllMode.ShowAlways));
            // safest processing mode 
            ImageAccessorSplitMode = ImageSubsetSplitMode.ByPlanes;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Specifies the normalization mode.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public NormalizeMode Normalization
        {
            get
            {
                return (NormalizeMode)this.GetCurrentChannelParameterValue(NormalizationLiteral);
            }
            set
            {
                // Any other mode is rejected before it is stored for the current channel.
                if (value != NormalizeMode.Clip && value != NormalizeMode.Auto)
                {
                    throw new ArgumentException("Invalid normalization mode.");
                }
                this.SetCurrentChannelParameterValue(NormalizationLiteral, value);
            }
        }

        private bool IsAnyChannelNormAuto
        {
            get
            {
                // True at the first channel set to Auto; with no channels the loop is skipped and
                // ExecuteCore runs a single pass.
                for (int i = 0; i < MultiChannelCount; i++)
                {
                    NormalizeMode normalizeMode = (NormalizeMode)GetChannelParameterValue(NormalizationLiteral, i);
                    if (normalizeMode == NormalizeMode.Auto)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        #endregion

              

        #region Overrides

        public override void UpdateMetadata()
        {
            base.UpdateMetadata();
            NormalizationMetadataUpdater.Instance.UpdateMetadata(Metadata[NormalizationLiteral], Input);
        }

        public override bool HasMultiChannelPropertiesOverride()
        {
            return true; // since normalization is multi-channelable
        }

        public override ProgressInfo GetProgressInfo()
        {
            // The field is read once into a local because ExecuteCore clears it in its finally
            // block, so the null check and the call below see the same reference.
            ImageProcessingFunction.FunctionComposer c = this.composer;
            
            ProgressInfo progress = base.GetProgressInfo();

            if (c != null)
            {
                return c.GetProgressInfo(progress);
            }
            
            return progress;
        }

        protected override void ChangeDisplaySetting(DisplaySetting displaySetting)
        {
            base.ChangeDisplaySetting(displaySetting);

            for (int chan = 0; chan < displaySetting.Channels.Count; chan++)
            {
                // Display channels beyond the parameter sets reuse the last set: with three
                // display channels and two sets, display channel 2 reads set 1.
                int multiChanIndex = Math.Min(chan, MultiChannelCount - 1);

                // when in auto mode reset the displaysettings to display the full range;
                NormalizeMode normMode = (NormalizeMode)GetChannelParameterValue(NormalizationLiteral, multiChanIndex);
                ChannelProcessingMode mode = (ChannelProcessingMode)GetChannelParameterValue("ChannelProcessingMode", multiChanIndex);
                // The reset happens only when the channel is in Auto mode and channels are
                // processed one by one.
                if ((normMode == NormalizeMode.Auto) && (mode == ChannelProcessingMode.EachChannel))
                {
                    displaySetting.Channels[chan].Reset(0.0, 1.0);
                }
            }
        }

        /// <summary>
        /// Whatever mode is asked for, the base hands over the whole image, so
        /// ExecuteImageAccessorArray does its own splitting.
        /// </summary>
        protected override ImageAccessorCollection[] GetInputSubsetImageAccessors(ImageSubsetSplitMode splitMode)
        {
            // ProcessingDimension is ignored, because we need the information of the whole stack
            return base.GetInputSubsetImageAccessors(ImageSubsetSplitMode.Entire);
        }

        protected override ImageAccessorCollection[] GetOutputSubsetImageAccessors(ImageSubsetSplitMode splitMode)
        {
            // ProcessingDimension is ignored, because we need the information of the whole stack
            return base.GetOutputSubsetImageAccessors(ImageSubsetSplitMode.Entire);
        }

        // The core method is called from BlockBasedFunction.Execute().
        protected override void ExecuteCore()
        {
            // One composer serves both runs of the block loop.
            this.composer = new ImageProcessingFunction.FunctionComposer(this);
            try
            {
                pass = 0;
                // New arrays start at zero; they are set to the float extremes only when a
                // gathering run follows.
                normMin = new float[MultiChannelCount];
                normMax = new float[MultiChannelCount];

                // The gathering run happens only for integer pixel types; floating-point input in
                // Auto mode goes through one run.
                if (IsAnyChannelNormAuto && PixelHelper.GetIsInteger(Input.PixelType))
                {
                    // initialize norm min and max
                    for (int i = 0; i < normMin.Length; i++)
                    {
                        // Starting from opposite extremes lets the first Math.Min and Math.Max in
                        // Execute2d or Execute3d take the first tile's range as it is.
                        normMin[i] = float.MaxValue;
                        normMax[i] = float.MinValue;
                    }

                    // this execute is to calculate 
                    base.ExecuteCore();

                    // From here GetPrimitive passes the gathered range, and
                    // ExecuteImageAccessorArray skips non-Auto channels, which keep their output
                    // from the first run.
                    pass = 1;

                }
                // normal processing pass
                base.ExecuteCore();
            }
            finally
            {
                this.composer = null;
            }
        }

        protected override void ExecuteImageAccessorArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            // In the rerun, channels not set to Auto return without touching their output.
            if (Normalization != NormalizeMode.Auto && pass == 1)
            {
                return;
            }

            // With a region of interest the part is processed whole rather than plane by plane.
            ImageSubsetSplitMode partMode = RoiBounds != null ? ImageSubsetSplitMode.Entire : this.ImageAccessorSplitMode;

            // Example: TotalLoopCount 2 and plane splitting with SizeM 3 give 1/(2*3) = 1/6 per
            // part; without plane splitting the share is 1/2.
            globalWeights = 1d / (TotalLoopCount * (partMode == ImageSubsetSplitMode.ByPlanes ? inputImageAccessorArray[0].Bounds.SizeM : 1));

            var parts = inputImageAccessorArray[0].GetImageAccessorCollection(partMode, ProcessingDimension);
            var outparts = outputImageAccessorArray[0].GetImageAccessorCollection(partMode, ProcessingDimension);

            // Each input part is paired with the output part in the same position and handed to
            // Executer.
            ImageExtensions.ExecuteImageAccessorCollection(parts, outparts, Executer);
        }

        

        protected override void Execute2d(Image2d input, Image2d output, TileContext tileContext)
        {
            // The output takes its layout from the input before the primitive writes into it.
            output.InitializeFrom(input);

            GradientSum2d op = (GradientSum2d)GetPrimitive();
            op.ExecuteSite = ExecuteSite;
            
            op.Execute(input, output);
            op.ExecuteSite = null;

            int curr = this.MultiChannelParameterIndex;
            // The channel's range grows by this tile's range, so after the first run it spans
            // every tile of the channel.
            normMax[curr] = Math.Max(normMax[curr], op.NormMax);
            normMin[curr] = Math.Min(normMin[curr], op.NormMin);
        }


        protected override void Execute3d(Image3d input, Image3d output, BlockContext blockContext)
        {
            output.InitializeFrom(input);

            GradientSum3d op = (GradientSum3d)GetPrimitive();
            op.ExecuteSite = ExecuteSite;

            op.Execute(input, output);
            op.ExecuteSite = null;

            int curr = this.MultiChannelParameterIndex;
            normMax[curr] = Math.Max(normMax[curr], op.NormMax);
            normMin[curr] = Math.Min(normMin[curr], op.NormMin);
     }

        protected override ImageProcessingPrimitive GetPrimitive()   
        {
            // The first run gives the primitive the channel's chosen mode; the rerun gives it -1
            // cast to NormalizeMode together with the gathered range.
            NormalizeMode selectedNormalizeMode = pass == 0 ? Normalization : (NormalizeMode)(-1);

            float normMaxValue = float.MinValue;
            float normMinValue = float.MaxValue;
            int curr = this.MultiChannelParameterIndex;

            // Without a valid channel index the primitive gets float.MinValue as NormMax and
            // float.MaxValue as NormMin.
            if (curr >= 0 && normMax.Length > curr)
            {
                normMaxValue = normMax[curr];
                normMinValue = normMin[curr];
            }

            // The 3D primitive is chosen here, matching the cast in Execute3d; otherwise
            // Execute2d's 2D cast applies.
            if (IsMultiDimensional)
            {
                return new GradientSum3d() { NormMax = normMaxValue, NormMin = normMinValue, Normalization = selectedNormalizeMode  };
            }
            else
            {
                return new GradientSum2d() { NormMax = normMaxValue, NormMin = normMinValue, Normalization = selectedNormalizeMode  };
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// helper function does multichannel processing
        /// </summary>
        private void Executer(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            // In Auto mode on integer input each call reports half the share, for example 1/12
            // instead of 1/6, so the two runs of an Auto channel on integer input add up to one share.
            double wf = (Normalization == NormalizeMode.Auto && PixelHelper.GetIsInteger(Input.PixelType)) ? globalWeights / 2.0 : globalWeights;
            // The composer runs the base per-part processing, which ends in Execute2d or
            // Execute3d, and weights its progress by wf.
            this.composer.ExecuteDelegateFunction(base.ExecuteImageAccessorArray, inputImageAccessorArray, outputImageAccessorArray, wf);
        }
               
        #endregion
    }
}

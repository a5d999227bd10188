/*
 * Approximates the image derivative with a Roberts cross filter on each channel, in 2D or 3D
 * depending on IsMultiDimensional. ExecuteCore runs the base block loop once, or twice when some
 * channel uses Auto normalization on integer pixels. The first run processes every channel and
 * widens each channel's normMin and normMax from the primitive's range in Execute2d or Execute3d.
 * The second run redoes only Auto channels, with GetPrimitive passing the gathered range to a
 * fresh primitive. Accessors are always taken whole and split by ExecuteImageAccessorArray into
 * parts that Executer sends through the composer, which also drives GetProgressInfo.
 */
using System;
using System.Windows;

using CyriTix;
using CyriTix.Primitives;
using CyriTix.View;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Approximates image derivative by applying a Roberts cross filter
    /// </summary>
    [Function("Roberts", "Approximates image derivative by applying a Roberts cross filter")]
    public class Roberts : MultiDimensionalIPFunction1In1Out
    {
        #region Constants & Fields

        private const string NormalizationLiteral = "Normalization";

        /// <summary>
        /// Progress share of one part, written in ExecuteImageAccessorArray and read by Executer.
        /// </summary>
        private double globalWeights;

        /// <summary>
        /// Per-channel lowest and highest primitive outputs, indexed by MultiChannelParameterIndex
        /// and recreated on each ExecuteCore.
        /// </summary>
        private float[] normMin;
        private float[] normMax;

        /// <summary>
        /// Non-null only during ExecuteCore, so GetProgressInfo otherwise returns the base
        /// progress.
        /// </summary>
        private ImageProcessingFunction.FunctionComposer composer;

        /// <summary>
        /// 0 in the first run of the block loop and 1 in the Auto-only rerun; GetPrimitive and
        /// ExecuteImageAccessorArray depend on it.
        /// </summary>
        private int pass;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Roberts"/> class.
        /// </summary>
        public Roberts()
        {
            TileMode = Image2dTileMode.Region;
            BlockMode = Image3dTileMode.LookAhead;

            // Only Clip and Auto are listed, matching the setter's check, and Clip is the default.
            MetadataListItemCollection normalizationMetaData = MetadataListItemCollection.FromValueTextLocalizeTriples(
                 NormalizeMode.Clip, "Clip", "Normalization_Clip",
                 NormalizeMode.Auto, "Auto", "Normalization_Auto");

            Metadata.Add(new ImageProcessingFunctionPropertyMetadata(NormalizationLiteral,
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
                return (NormalizeMode)GetCurrentChannelParameterValue(NormalizationLiteral);
            }
            set
            {
                // Modes other than Clip and Auto are rejected before anything is stored for the
                // current channel.
                if (value != NormalizeMode.Clip && value != NormalizeMode.Auto)
                {
                    throw new ArgumentException("Invalid normalization mode.");
                }
                SetCurrentChannelParameterValue(NormalizationLiteral, value);
            }
        }

        private bool IsAnyChannelNormAuto
        {
            get
            {
                // Returns true at the first Auto channel; with no channels the result is false and
                // only one run happens.
                for (int i = 0; i < this.MultiChannelCount; i++)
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
            // Shows or hides the Normalization setting depending on the input's pixel type.
            UpdateNormalizationMetadata();
            

        }

        public override bool HasMultiChannelPropertiesOverride()
        {
            return true; // since normalization is multi-channelable
        }

        public override ProgressInfo GetProgressInfo()
        {
            // Read once into a local because ExecuteCore nulls the field in finally, so the check
            // and the call use the same reference.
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
                // Display channels past the parameter sets reuse the last set: four display
                // channels and two sets map channels 2 and 3 to set 1.
                int multiChanIndex = Math.Min(chan, MultiChannelCount - 1);

                // when in auto mode reset the displaysettings to display the full range;
                NormalizeMode normMode = (NormalizeMode)GetChannelParameterValue(NormalizationLiteral, multiChanIndex);
                ChannelProcessingMode mode = (ChannelProcessingMode)GetChannelParameterValue("ChannelProcessingMode", multiChanIndex);
                // The display range is reset only for Auto channels processed one by one.
                if ((normMode == NormalizeMode.Auto) && (mode == ChannelProcessingMode.EachChannel))
                {
                    displaySetting.Channels[chan].Reset(0.0, 1.0);
                }
                
            }
        }

        /// <summary>
        /// The whole image is always requested, so ExecuteImageAccessorArray decides how to split
        /// it.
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
            // A new composer for this run, shared by both runs of the block loop.
            this.composer = new ImageProcessingFunction.FunctionComposer(this);
            try
            {
                pass = 0;
                normMin = new float[MultiChannelCount];
                // New arrays hold zeros; they are set to the float extremes only before a
                // gathering run.
                normMax = new float[MultiChannelCount];

                // The gathering run applies only to integer pixel types; floating-point input with
                // Auto takes a single run.
                if (IsAnyChannelNormAuto && PixelHelper.GetIsInteger(Input.PixelType))
                {
                    // initialize norm min and max
                    for (int i = 0; i < normMin.Length; i++)
                    {
                        // Opposite extremes let the first Math.Min and Math.Max in Execute2d or
                        // Execute3d adopt the first tile's range directly.
                        normMin[i] = float.MaxValue;
                        normMax[i] = float.MinValue;
                    }

                    // this execute is to calculate 
                    base.ExecuteCore();

                    // After this, GetPrimitive passes the gathered range and non-Auto channels are
                    // skipped, keeping their first-run output.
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
            // During the rerun, any channel not in Auto mode returns at once.
            if (Normalization != NormalizeMode.Auto && pass == 1)
            {
                return;
            }

            // A region of interest makes the part whole instead of split by planes.
            ImageSubsetSplitMode partMode = RoiBounds != null ? ImageSubsetSplitMode.Entire : this.ImageAccessorSplitMode;

            // Example: TotalLoopCount 4 and plane splitting with SizeM 2 give 1/(4*2) = 1/8 per
            // part; otherwise 1/4.
            globalWeights = 1d / (TotalLoopCount * (partMode == ImageSubsetSplitMode.ByPlanes ? inputImageAccessorArray[0].Bounds.SizeM : 1));

            var parts = inputImageAccessorArray[0].GetImageAccessorCollection(partMode, ProcessingDimension);
            var outparts = outputImageAccessorArray[0].GetImageAccessorCollection(partMode, ProcessingDimension);

            // Input and output parts are paired by position and run through Executer.
            ImageExtensions.ExecuteImageAccessorCollection(parts, outparts, Executer);
        }


        protected override void Execute2d(Image2d input, Image2d output, TileContext tileContext)
        {
            // The output takes its layout from the input before the primitive fills it.
            output.InitializeFrom(input);

            Roberts2d op = (Roberts2d)GetPrimitive();
            op.ExecuteSite = ExecuteSite;

            op.Execute(input, output);
            op.ExecuteSite = null;

            int curr = this.MultiChannelParameterIndex;
            // The channel's range is widened by this tile's range, so after the first run it
            // covers the whole channel.
            normMax[curr] = Math.Max(normMax[curr], op.NormMax);
            normMin[curr] = Math.Min(normMin[curr], op.NormMin);

        }

        protected override void Execute3d(Image3d input, Image3d output, BlockContext blockContext)
        {
            output.InitializeFrom(input);

            Roberts3d op = (Roberts3d)GetPrimitive();
            op.ExecuteSite = ExecuteSite;

            op.Execute(input, output);
            op.ExecuteSite = null;

            int curr = MultiChannelParameterIndex;
            normMax[curr] = Math.Max(normMax[curr], op.NormMax);
            normMin[curr] = Math.Min(normMin[curr], op.NormMin);
        }

        protected override ImageProcessingPrimitive GetPrimitive()   
        {
            // The first run uses the channel's own mode; the rerun uses -1 cast to NormalizeMode
            // along with the gathered range.
            NormalizeMode selectedNormalizeMode = pass == 0 ? Normalization : (NormalizeMode)(-1);

            float normMaxValue = float.MinValue;
            float normMinValue = float.MaxValue;
            int curr = this.MultiChannelParameterIndex;

            // With no valid channel index the primitive receives float.MinValue as NormMax and
            // float.MaxValue as NormMin.
            if (curr >= 0 && normMax.Length > curr)
            {
                normMaxValue = normMax[curr];
                normMinValue = normMin[curr];
            }

            // The 3D primitive matches the cast in Execute3d; the 2D one matches Execute2d.
            if (IsMultiDimensional)
            {
                return new Roberts3d() { NormMax = normMaxValue, NormMin = normMinValue, Normalization = selectedNormalizeMode  };
            }
            else
            {
                return new Roberts2d() { NormMax = normMaxValue, NormMin = normMinValue, Normalization = selectedNormalizeMode  };
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// helper function does multichannel processing
        /// </summary>
        private void Executer(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            // On integer input, Auto channels report half the share per call, e.g. 1/16 instead
            // of 1/8, since they are processed in both runs.
            double wf = (Normalization == NormalizeMode.Auto && PixelHelper.GetIsInteger(Input.PixelType)) ? globalWeights / 2.0 : globalWeights;
            // The composer runs the base per-part processing, which reaches Execute2d or
            // Execute3d, weighting progress by wf.
            this.composer.ExecuteDelegateFunction(base.ExecuteImageAccessorArray, inputImageAccessorArray, outputImageAccessorArray, wf);
        }

        private void UpdateNormalizationMetadata()
        {
            // Visible only when an input exists and its pixels are integers; collapsed otherwise.
            if (Input != null && PixelHelper.GetIsInteger(Input.PixelType))
            {
                Metadata[NormalizationLiteral].Visibility = Visibility.Visible;
            }
            else
            {
                Metadata[NormalizationLiteral].Visibility = Visibility.Collapsed;
            }
        }
        #endregion

    }
}

/*
 * Multi-dimensional image function that corrects a stack for background, decay and flicker, with
 * the correction mode kept separately for each channel. The constructor registers the selectable
 * mode combinations and a hidden execution option, then sets up the per-channel parameter storage
 * for its single input. Before running, it forces block tiling, splits the work at image-document
 * level and requires at least one dimension beyond the 2d plane. During a run a FunctionComposer
 * shapes the progress reports. Each 2d plane goes to a newly built ImageCorrection2d that carries
 * the correction value and mode held in the fields.
 */
using System;
using System.Collections.ObjectModel;

using Zenlelio.Micro;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Ipp;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;
using static Zenlelio.Micro.Processing.Exponential;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// An image processing function for which corrects an image suffering 
    /// from background noise, fluorescence decay and/or acquisition fluctuations.
    /// </summary>
    [Function("ImageCorrection", "Function attempting to recover an image suffering from background noise, fluorescent decay and/or acquisition intensity fluctuations.")]
    public class ImageCorrection : MultiDimensionalIPFunction1In1Out
    {
        #region Fields
        /// <summary>
        /// This scalar is copied into every ImageCorrection2d that GetPrimitive builds. It is
        /// subtracted or multiplied depending on the primitive's mode.
        /// </summary>
        private double correctionValue;
        /// <summary>
        /// This is the mode handed to the primitive, kept apart from the per-channel CorrectionMode
        /// property.
        /// </summary>
        private ImageCorrectionModes primitiveCorrectionMode;
        /// <summary>
        /// Set only while ExecuteCore runs. GetProgressInfo routes progress through it when it is
        /// present.
        /// </summary>
        private FunctionComposer composer;
        private double globalWeight;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Create a new instance of the <see cref="ImageCorrection"/> class.
        /// </summary>
        public ImageCorrection()
        {
            // Correction Mode
            MetadataListItemCollection listMetadata = new MetadataListItemCollection(new object[] {
						ImageCorrectionModes.Background, "@ImageCorrectionMode_Background|Background",
						ImageCorrectionModes.Decay, "@ImageCorrectionMode_Decay|Decay",
                        ImageCorrectionModes.Flicker, "@ImageCorrectionMode_Flicker|Flicker",
						ImageCorrectionModes.Background | ImageCorrectionModes.Decay, "@ImageCorrectionMode_BackgroundDecay|Background + Decay",
						ImageCorrectionModes.Background | ImageCorrectionModes.Flicker, "@ImageCorrectionMode_BackgroundFlicker|Background + Flicker",
						ImageCorrectionModes.Flicker | ImageCorrectionModes.Decay, "@ImageCorrectionMode_DecayFlicker|Decay + Flicker",
						ImageCorrectionModes.Background | ImageCorrectionModes.Flicker | ImageCorrectionModes.Decay, "@ImageCorrectionMode_All|Background + Decay + Flicker"});
            
            // The list offers every non-empty combination of the three flags. The default selects
            // all three corrections together.
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("CorrectionMode", listMetadata, ImageCorrectionModes.Background | ImageCorrectionModes.Flicker | ImageCorrectionModes.Decay, ShowAllMode.ShowAlways));
            // The setter writes to the per-channel store, so this seeds the current channel with
            // the metadata default.
            CorrectionMode = Metadata["CorrectionMode"].GetDefaultValue<ImageCorrectionModes>();

            // Execution Option
            listMetadata = new MetadataListItemCollection(new object[] {
                DcvExecutionOption.Copy, "@DcvExecutionOption_Copy|Copy",
                DcvExecutionOption.Execute, "@DcvExecutionOption_Execute|Execute",
                DcvExecutionOption.Skip, "@DcvExecutionOption_Skip|Skip"});

            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("ExecutionOption", listMetadata, DcvExecutionOption.Execute, ShowAllMode.ShowAlways));
            // The option keeps Execute as its default but is collapsed so the user does not see
            // it.
            Metadata["ExecutionOption"].Visibility = System.Windows.Visibility.Collapsed;
            ExecutionOption = Metadata["ExecutionOption"].GetDefaultValue<DcvExecutionOption>();


            // One input is added first, so the channel initialization below has an input to size
            // its per-channel values from.
            InputImages.Add(new ImageDocument());

            // Init MCC
            InitializeMultiChannelParameters(InputImages);

            UseCPP = true;
        }
        #endregion Constructors

        #region Properties

        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public ImageCorrectionModes CorrectionMode
        {
            get
            {
                // Values are stored per channel, so both get and set act on whichever channel is
                // current.
                return (ImageCorrectionModes)GetCurrentChannelParameterValue("CorrectionMode");
            }
            set
            {
                SetCurrentChannelParameterValue("CorrectionMode", value);
            }
        }

        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public DcvExecutionOption ExecutionOption
        {
            get
            {
                return (DcvExecutionOption)GetCurrentChannelParameterValue("ExecutionOption");
            }
            set
            {
                SetCurrentChannelParameterValue("ExecutionOption", value);
            }
        }

        public bool UseCPP
        {
            get;
            set;
        }

        #endregion Properties

        #region Overrides

        public override bool HasMultiChannelPropertiesOverride()
        {
            return true;
        }

        public override ProgressInfo GetProgressInfo()
        {
            // The field is read once into a local. The null check and the call then use the same
            // object even if ExecuteCore clears the field meanwhile.
            FunctionComposer composer = this.composer;
            ProgressInfo progressInfo = base.GetProgressInfo();

            if (composer != null)
            {
                return composer.GetProgressInfo(progressInfo);
            }

            return progressInfo;
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Support is checked on a temporary primitive, so only Gray8, Gray16 and Single inputs
            // are accepted.
            return GetPrimitive().SupportsInputPixelType(pixelType);
        }

        public override void UpdateMetadata()
        {
            base.UpdateMetadata();
            // Runs after the base update, so the final Dimension3rd choice list does not offer
            // None.
            UpdateDimension3rdMetadata();
        }

        #endregion Overrides

        #region Protected Methods
        protected override void InitializeMultiChannelParameters(ObservableCollection<IImage> newInputImages)
        {
            ImageProcessingFunctionPropertyMetadata cm = this.Metadata["CorrectionMode"] as ImageProcessingFunctionPropertyMetadata;
            // The count is read before the base call, because that call may bring the value list
            // up to the new channel count.
            int multiChannelValueCount = cm.MultiChannelValues.Count;
            
            base.InitializeMultiChannelParameters(newInputImages);

            if (cm == null)
                return;

            // If there were fewer stored modes than channels, channel 0's mode is copied into
            // every newly added channel. For example, with one stored value and three channels,
            // channels 1 and 2 both receive channel 0's mode.
            if (multiChannelValueCount < this.MultiChannelCount)
            {
                for (int i = Math.Max(1, multiChannelValueCount); i < this.MultiChannelCount; i++)
                {
                    cm.MultiChannelValues[i] = cm.MultiChannelValues[0];
                }
            }
        }

        protected override void PreExecuteOverride()
        {            
            // force TileMode to Block !! (ImageCorrectionFunction does not support slice- or 2D-lists !!)
            TileMode = Image2dTileMode.Block;
            // Both tile modes are set before the base pre-execution runs, so the base sees block
            // mode for 2d and 3d tiling.
            BlockMode = Image3dTileMode.Block;

            base.PreExecuteOverride();

            // Corrections act along an extra dimension, so a plain 2d input is rejected before any
            // work starts.
            if (Input.Bounds.Dimensionality <= 2)
            {
                throw new ImageProcessingInputException(Name, Localizer.Instance.GetString("ImageProcessing_MissingExtraDimension", "The input image must have at least one extra dimension where corrections should take place!"), null);
            }

            // None is also removed from the Dimension3rd choices by UpdateDimension3rdMetadata.
            // This check rejects it if it is set anyway.
            if (Dimension3rd == ThirdProcessingDimension.None)
            {
                ProcessingExceptionHelper.UnsupportedParameterValue(Name, "Dimension3rd", Dimension3rd);
            }
        }

        protected override void ExecuteCore()
        {
            // A new composer is created for each run, and progress queries go through it while
            // base.ExecuteCore works.
            composer = new FunctionComposer(this);

            ProgressMessage = Localizer.Instance.GetString("ImageProcessing_ImageCorrection_DefaultProgressMessage", "Correcting stack ...");
            try
            {
                base.ExecuteCore();
            }
            finally
            {
                // The finally block clears the message and the composer even when the run fails,
                // so GetProgressInfo falls back to the base progress.
                ProgressMessage = string.Empty;
                composer = null;
            }
        }

        protected override ImageAccessorCollection[] GetInputSubsetImageAccessors(ImageSubsetSplitMode splitMode)
        {
            // The requested split mode is ignored; input and output are always split at
            // image-document level.
            return base.GetInputSubsetImageAccessors(ImageSubsetSplitMode.SplitAtImageDocument);
        }
        protected override ImageAccessorCollection[] GetOutputSubsetImageAccessors(ImageSubsetSplitMode splitMode)
        {
            return base.GetOutputSubsetImageAccessors(ImageSubsetSplitMode.SplitAtImageDocument);
        }
        protected override void Execute2d(Image2d input2d, Image2d output2d, TileContext tileContext)
        {
            ImageCorrection2d primitive = GetPrimitive() as ImageCorrection2d;

            // The execute site is attached only for the duration of this call and detached
            // afterwards.
            primitive.ExecuteSite = this.ExecuteSite;
            primitive.Execute(input2d, output2d);
            primitive.ExecuteSite = null;
        }
        #endregion Protected Methods

        #region Private Methods
        protected override ImageProcessingPrimitive GetPrimitive()
        {
            // Each call returns a new primitive holding the current field values, so a change to
            // those fields applies to the next plane processed.
            return new ImageCorrection2d()
            {
                CorrectionMode = primitiveCorrectionMode,
                CorrectionValue = correctionValue
            };
        }

        /// <summary>
        /// Evaluates a sum of exponential terms, funcPar[i] times exp(-x times funcPar[i + 1]), at
        /// x. For each parameter it writes the partial derivative into dydfPar: the exponential
        /// itself for an amplitude, and minus amplitude times x times the exponential for its rate.
        /// </summary>
        private static double DecayFunctional(double x, Vector funcPar, Vector dydfPar, params object[] list)
        {
            double e;
            double y = 0;

            // Steps through (amplitude, rate) pairs. Stopping before the last element keeps i + 1
            // in range.
            for (int i = 0; i < funcPar.Length - 1; i += 2)
            {
                e = Math.Exp(-x * funcPar[i + 1]);
                y += funcPar[i] * e;

                dydfPar[i] = e;
                dydfPar[i + 1] = -funcPar[i] * e * x;

                // With exactly three parameters the loop runs once and funcPar[2] acts as a
                // constant offset. For example, with funcPar = [100, 0.1, 5] and x = 10: e =
                // exp(-1) ≈ 0.368, y ≈ 36.8 + 5 = 41.8, and dydfPar becomes [0.368, -367.9, 1].
                if (funcPar.Length == 3)
                {
                    y += funcPar[i + 2];
                    dydfPar[i + 2] = 1;
                }
            }

            return y;
        }


        /// <summary>
        /// Calculates the weight for progress information calculation.
        /// </summary>
        /// <param name="weight">Total weight to calculate single progress weight from.</param>
        /// <param name="count">The count of slices in the 3rd image dimension.</param>
        /// <returns>The weight for an individual progress step.</returns>
        private double CalculateProgressWeight(double weight, double count)
        {
            // The progress weight depends on the actual function mode.
            // However, the total number of <count> slices must be
            // cumulated in any case.
			double cumulateItems = 0;

			// Each selected correction adds its share of steps. For example, with all three modes
			// and count = 10 the total is 10 + 11 + 10 = 31, so a weight of 1.0 gives 1/31 per
			// step.
			if ((CorrectionMode & ImageCorrectionModes.Flicker) != 0)
			{
				cumulateItems += count;
			}

			if ((CorrectionMode & ImageCorrectionModes.Background) != 0)
			{
				// Background counts one step more than the number of slices.
				cumulateItems += count + 1;
			}

			if ((CorrectionMode & ImageCorrectionModes.Decay) != 0)
			{
				cumulateItems += count;
			}

			// Calculate the single progress step by dividing the accumulated weight
			// by the determined number of overall steps, while ensuring non-zero
			// divisor.
			return (cumulateItems > 0) ? (weight / cumulateItems) : weight;
        }

        /// <summary>
        /// Updates the metadata of the third dimension to remove the none option 
        /// since the the function doesn't support it.
        /// </summary>
        private void UpdateDimension3rdMetadata()
        {
            // Edits the Dimension3rd choice list in place, so the change shows up wherever that
            // metadata is displayed.
            MetadataListItemCollection list = Metadata.GetValueMetadata<MetadataListItemCollection>("Dimension3rd");

            for (int i = 0; i < list.Count; i++)
            {
                // Removes the None entry so that option cannot be picked for this function.
                if ((ThirdProcessingDimension)list[i].Value == ThirdProcessingDimension.None)
                {
                    list.RemoveAt(i);
                }
            }
        }
        #endregion Private Methods
    }



    /// <summary>
    /// An image processing function for which corrects the 3rd dimension of an image suffering 
    /// from background noise, fluorescence decay and/or acquisition fluctuations.
    /// </summary>
    [Function("StackCorrection", "Function attempting to recover an image suffering from background noise, fluorescent decay and/or acquisition intensity fluctuations.")]
    [ImageProcessing(1, 1)]
    public class StackCorrection : ImageCorrection
    {
        #region Constructors
        /// <summary>
        /// Create a new instance of the <see cref="StackCorrection"/> class.
        /// </summary>
        public StackCorrection()
        {
        }
        #endregion Constructors

    }//end StackCorrection
}

/*
 * Averages each pixel over a gliding window of time frames and multiplies the result by a scaling
 * factor, done by a TimeAverage3d primitive that the base runs block-wise. The averaging length
 * and scaling factor are plain fields copied into a new primitive whenever the base asks for one.
 * UpdateMetadata narrows the ranges offered for both parameters to the current input. PreExecute3d
 * rejects blocks with fewer frames than the averaging length before the primitive adapts the block
 * context.
 */
using System;
using Zenlelio.Micro;
using CyriTix;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;


namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Natively handles 8 and 16 bit pixel types and needs a time dimension; multi-block images and
    /// ROIs are not processed.
    /// </summary>
    [Function("TimeAverage", "Performs an unweighted gliding average over time.")]
    [ImageProcessing(1, 1, AffectedImageParts.Pixels | AffectedImageParts.ImageMetadata,
        RequiredImageDimensions = Dimensions.T,
        NativelySupportedPixelTypes = SupportedPixelTypes.Gray8 | SupportedPixelTypes.Gray16 | SupportedPixelTypes.Bgr24 | SupportedPixelTypes.Bgr48 | SupportedPixelTypes.Bgra32,
        CanProcessMultiBlockImages = false,
        CanProcessRois = false
        )]
    public class TimeAverage : TimelapseFunctionBase, IDynamicMetadata
    {
        
        /// <summary>
        /// These strings are used as keys into Metadata by the range updates below; they spell the
        /// property names.
        /// </summary>
        private const string AveragingLengthName = "AveragingLength";
        private const string ScalingFactorName = "ScalingFactor";

        private const int MinAveragingLength = 2;
        private const int MaxAveragingLength = 100000;
        private const int AveragingLengthStep = 1;
        private const int DefaultAveragingLength = 2;
        private const double MinScalingFactor = 0.0;
        private const double MaxScalingFactor = 100000.0;
        private const double ScalingFactorStep = 0.1;
        private const double DefaultScalingFactor = 1.0;

        private int averagingLength = DefaultAveragingLength;
        private double scalingFactor = DefaultScalingFactor;

        /// <summary>
        /// The attribute declares a range of 2 to 100000, but the setter itself only rejects
        /// negative values.
        /// </summary>
        [ValueRange(true, MinInclusive = MinAveragingLength, MaxInclusive = MaxAveragingLength, SmallStep = AveragingLengthStep, LargeStep = 10*AveragingLengthStep)]
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public int AveragingLength
        {
            get
            {
                return averagingLength;
            }
            set
            {
                if (value < 0)
                    throw new ArgumentOutOfRangeException("value");

                averagingLength = value;
            }
        }

        [ValueRange(false, MinInclusive = MinScalingFactor, MaxInclusive = MaxScalingFactor, SmallStep = ScalingFactorStep, LargeStep = 2.0)]
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public double ScalingFactor
        {
            get
            {
                return scalingFactor;
            }
            set
            {
                scalingFactor = value;
            }
        }

        /// <summary>
        /// Executes the time average function on an image.
        /// </summary>
        /// <param name="input">The input image.</param>
        /// <param name="output">The output image.</param>
        /// <param name="averagingLength">The number of time frames over which the time averaging is done.</param>
        /// <param name="scalingFactor">The scaling factor.</param>
        public static void Execute(IImage input, IImage output, int averagingLength, double scalingFactor)
        {
            // Properties are set in the initializer before Execute, so the primitive is built with
            // these values; a fault recorded during the run is rethrown as an exception
            // afterwards.
            var function = new TimeAverage { Input = input, Output = output, ScalingFactor = scalingFactor, AveragingLength = averagingLength };
            function.Execute();
            ProcessingExceptionHelper.ThrowIfFaulted(typeof(TimeAverage), function);
        }
        
       
        #region IDynamicMetadata Members

        /// <summary>
        /// Updates the metadata.
        /// </summary>
        public virtual void UpdateMetadata()
        {
            // Does nothing until an input is set, because both ranges are derived from it.
            UpdateTimeAverageUI();
        }

        #endregion

        /// <summary>
        /// Pre-executes the 3d.
        /// </summary>
        /// <param name="blockContext">The tile context.</param>
        protected override void PreExecute3d(BlockContext blockContext)
        {
            base.PreExecute3d(blockContext);

            // Depth of the input box, reported as the number of time frames in the error below.
            int numInputImages = blockContext.InputBox.Depth;
            // A window longer than the series cannot be filled: with 5 frames and AveragingLength
            // 7 this throws with "5" and "7" in the message.
            if (numInputImages < AveragingLength)
            {
                string s = Localizer.Instance.GetString("TimeLapseProcessing_NotEnoughTimeFrames", "Input has too few time frames: {0:D} (required {1:D}).");
                throw new ImageProcessingInputException(Name, string.Format(s, numInputImages, AveragingLength));
            }

            // The primitive adjusts the block context only after the frame check has passed.
            GetPrimitive().TransformBlockContext(blockContext);
        }

        /// <summary>
        /// Returns the specific timelapse primitive.
        /// </summary>
        /// <returns></returns>
        protected override TimelapsePrimitive GetPrimitive()
        {
            // A new primitive is built on each call with the current length; the scaling factor is
            // narrowed to float.
            return new TimeAverage3d(AveragingLength, (float)ScalingFactor);
        }
        #region private members

        

        /// <summary>
        /// Updates the time average UI.
        /// </summary>
        private void UpdateTimeAverageUI()
        {
            if (Input == null)
            {
                return;
            }
            UpdateAveragingLengthMetadata();
            UpdateScalingFactorMetadata();
        }

        /// <summary>
        /// Updates the scaling factor metadata.
        /// </summary>
        private void UpdateScalingFactorMetadata()
        {
            PixelType inType = Input.PixelType;
            RangeMetadata scalingFactorRange = Metadata.GetValueMetadata<RangeMetadata>(ScalingFactorName);
            // The maximum scaling factor is the smaller of the pixel type's maximum value and
            // 100000; for a type whose maximum is 255 it becomes 255.
            scalingFactorRange.Maximum = Math.Min(PixelHelper.GetMaxValue(inType), MaxScalingFactor);
        }

        /// <summary>
        /// Updates the averaging length metadata.
        /// </summary>
        private void UpdateAveragingLengthMetadata()
        {
            RangeMetadata averagingLengthRange = Metadata.GetValueMetadata<RangeMetadata>(AveragingLengthName);
            SubsetBounds bounds = Input.Bounds.Clone();
            // The minimum is normally 2 but drops to 1 for a one-frame series, so it never exceeds
            // the maximum. For SizeT 50 the range is 2 to 50.
            averagingLengthRange.Minimum = Math.Min(bounds.SizeT, MinAveragingLength);
            averagingLengthRange.Maximum = bounds.SizeT;
        }
        #endregion
    }
}

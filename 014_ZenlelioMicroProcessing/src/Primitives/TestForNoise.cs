/*
 * Measures the mean and standard deviation of a Gray8 or Gray16 image, once on the raw pixels and
 * once after subtracting that mean in a float copy, and reports all four divided by the pixel
 * type's maximum value. Results start as NaN and are replaced only by a run on a supported type.
 */
using CyriTix.Primitives;
using System.Windows;
using CyriTix;
using Zenlelio.Micro.Processing.Ipp;
using Zenlelio.Micro.Analyzing.Processing.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// Determines mean and standard deviation of an image
    /// </summary>
    public class TestForNoise : ImageProcessingPrimitive2d1InPlace
    {
        #region Results

        /// <summary>
        /// All four results are normalized by the pixel type's maximum, so they are fractions of
        /// full scale rather than raw gray levels.
        /// </summary>
        private double stdDevOriginal;
        private double meanOriginal;
        private double meanOfMeanSubtracted;
        private double stdDevOfMeanSubtracted;

        #endregion Results

        /// <summary>
        /// Initializes a new instance of the <see cref="TestForNoise"/> class.
        /// </summary>
        public TestForNoise()
        {
            // NaN marks results that were never computed; ConvertForStitchImageCharacteristics
            // treats any NaN as invalid.
            this.InvalidateResults();
        }

        public double MeanOfMeanSubtracted
        {
            // Setters are protected, so the values come only from Execute or a subclass.
            protected set { this.meanOfMeanSubtracted = value; }
            get { return this.meanOfMeanSubtracted; }
        }
        public double StandardDeviationOfMeanSubtracted
        {
            protected set { this.stdDevOfMeanSubtracted = value; }
            get { return this.stdDevOfMeanSubtracted; }
        }
        public double MeanOriginal
        {
            protected set { this.meanOriginal = value; }
            get { return this.meanOriginal; }
        }
        public double StandardDeviationOriginal
        {
            protected set { this.stdDevOriginal = value; }
            get { return this.stdDevOriginal; }
        }

        #region ImageProcessingFunction stuff

        /// <summary>
        /// Determines if the given pixel type is supported by the function as input.
        /// </summary>
        /// <param name="pixelType">Pixel type to check as input type.</param>
        /// <returns>True if the function can handle the given input pixel type.</returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Gray8:
                case PixelType.Gray16:
                    return true;
                default:
                    return false;
            }
        }
        #endregion

        #region ImageProcessing stuff

        /// <summary>  
        /// Executes the function.
        /// </summary>
        public override void Execute()
        {
            this.Input.BeginAccess();

            try
            {
                this.ExecuteOnData(this.Input);
            }
            finally
            {
                // decrease usage count on input
                this.Input.EndAccess();
            }
        }

        #endregion

        /// <summary>
        /// Executes the function on the specified image data using ipp
        /// </summary>
        /// <param name="input">image with input data</param>
        private void ExecuteOnData(Image2d input)
        {
            // Check pixeltypes
            switch (input.PixelType)
            {
                // Unsupported types return without writing any result, leaving the previous values
                // in place.
                default:
                    return;
                case PixelType.Gray8:
                case PixelType.Gray16:
                    
                    double maxValue = PixelHelper.GetMaxValue(input.PixelType);
                    // Item1 is the mean and Item2 the standard deviation, both in raw gray levels
                    // before dividing by the maximum.
                    var statisticsOrig = IppPrimitives.MeanStandardDeviation(input.PixelType, input.GetDataBufferAtOffset(), input.Stride, input.Width, input.Height);
                    this.MeanOriginal = statisticsOrig.Item1 / maxValue;
                    this.StandardDeviationOriginal = statisticsOrig.Item2 / maxValue;


                    // The copy is 32-bit float so values below the mean can become negative; the
                    // input itself is not altered.
                    Image2d tmpImage = new Image2d(input.Width, input.Height, PixelType.Gray32Float);
                    Copy2dIpp copy = new Copy2dIpp() { Input = input, Output = tmpImage };
                    copy.Execute();
                    tmpImage.BeginAccess();
                    // Subtracting the raw mean centres the copy, so its mean should come out near
                    // zero and its standard deviation should match the original.
                    IppPrimitives.SubConstantInplace(tmpImage.PixelType, tmpImage.GetDataBufferAtOffset(), tmpImage.Stride, statisticsOrig.Item1, 0, tmpImage.Width, tmpImage.Height);

                    var statisticsSub = IppPrimitives.MeanStandardDeviation(tmpImage.PixelType, tmpImage.GetDataBufferAtOffset(), tmpImage.Stride, tmpImage.Width, tmpImage.Height);
                    // The temporary image is released once its statistics are read.
                    tmpImage.EndAccess();
                    tmpImage.Dispose();

                    this.MeanOfMeanSubtracted = statisticsSub.Item1 / maxValue;
                    this.StandardDeviationOfMeanSubtracted = statisticsSub.Item2 / maxValue;
                    break;
            }
        }

        private void InvalidateResults()
        {
            this.meanOfMeanSubtracted = this.stdDevOfMeanSubtracted = this.meanOriginal = this.stdDevOriginal = double.NaN;
        }
    }
}

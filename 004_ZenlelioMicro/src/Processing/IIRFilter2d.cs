/*
 * Holds coefficient arrays for recursive filters and runs the filter on Float32 data.
 * SecondOrderCoeff turns a smoothing parameter alpha into the array for one IirFilterType.
 * Coefficients and FilterType are then set on the instance, and Execute locks Input and Output
 * before handing their data to ExecuteOnData.
 */
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing
{
    public partial class IIRFilter2d : ImageProcessingPrimitive2d1In1Out
    {
        /// <summary>
        /// The array length depends on the filter type: 2 entries, 3 entries or 6 entries.
        /// </summary>
        private double[] coefficients;
        private IirFilterType filterType;
        private ExecutionSiteHelper siteHelper = new ExecutionSiteHelper();

        public double[] Coefficients
        {
            get { return this.coefficients; }
            set { this.coefficients = value; }
        }

        public IirFilterType FilterType
        {
            get { return this.filterType; }
            set { this.filterType = value; }
        }

        public ProcessingDimensions Dimension { get; set; }

        /// <summary>
        /// Calc filter coefficients
        /// </summary>
        /// <param name="alpha">alpha parameter</param>
        public static double[] SecondOrderCoeff(double alpha, IirFilterType filterType)
        {
            // Every entry below is built from e^-alpha. Example: alpha=1 gives 0.3679.
            double exponential = Math.Exp(-alpha);

            switch (filterType)
            {
                case IirFilterType.SmoothOrder1:
                {
                    double[] input = new double[2];

                    // Both entries are e^-alpha. Example: alpha=1 gives [0.3679, 0.3679].
                    input[0] = exponential;
                    input[1] = exponential;

                    return input;
                }

                case IirFilterType.LaplaceOfGauss:
                {
                    double[] input = new double[3];
                    // A0 = 2*expo, B1 = -expo^2
                    input[0] = 2.0 * exponential;
                    input[1] = -exponential * exponential;
                    // This third entry is a gain of (1-e^2)/2. Example: alpha=1 gives [0.7358,
                    // -0.1353, 0.4323].
                    input[2] = 0.5 * (1.0 - exponential * exponential);

                    return input;
                }

                case IirFilterType.SmoothOrder2:
                {
                    double[] input = new double[6];

                    // set-up Smooth coefficients
                    double w = (1.0 - exponential) * (1.0 - exponential) / (1.0 + 2.0 * alpha * exponential - exponential * exponential);
                    // Example: alpha=1 gives w = 0.3996/1.6005 = 0.2497. The entries are then
                    // [0.2497, 0, 0.1837, -0.0338, 0.7358, -0.1353]; the second entry is zero
                    // because alpha-1 is zero.
                    input[0] = w;
                    input[1] = w * exponential * (alpha - 1);
                    input[2] = w * exponential * (alpha + 1);
                    input[3] = -w * exponential * exponential;
                    // The last two entries are the same pair as the first two of LaplaceOfGauss.
                    input[4] = 2.0 * exponential;
                    input[5] = -exponential * exponential;

                    return input;
                }

                default:
                {
                    // Any other filter type returns null, so callers get no array for it.
                    return null;
                }
            }
        }

        /// <summary>
        /// Primitive excecution
        /// </summary>
        public override void Execute()
        {
            using (ImageDataLock locker = new ImageDataLock(this.Input, this.Output))
            {
                this.ExecuteOnData(this.Input.Data, this.Output.Data);
            }
        }

        /// <summary>
        /// Returns true if the primitive supports the given pixel type as image data input
        /// </summary>
        /// <param name="pixelType">Pixel type to test</param>
        /// <returns>True if the pixel type is supported</returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Only Float32 input is accepted.
            return pixelType == PixelType.Gray32Float;
        }
    }
}

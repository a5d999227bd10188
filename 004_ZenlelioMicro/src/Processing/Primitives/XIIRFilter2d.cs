/*
 * Keeps Sigma and FilterType for IIRFilter2d and recomputes its second-order coefficients whenever
 * either one is set, using 1.410474 divided by Sigma. Execute hands the current type and
 * coefficients to a new IIRFilter2d over all dimensions. Only Float input is reported as
 * supported.
 */
using CyriTix.Primitives;

using CyriTix;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// Recursive filter whose second order coefficients are derived from
    /// Sigma and FilterType.
    /// </summary>

    public class XIIRFilter2d : ImageProcessingPrimitive2d1In1Out
    {
        #region fields

        private IirFilterType filterType;

        private double[] coefficients;

        private double sigma;

        #endregion fields

        #region properties

        public double Sigma
        {
            get { return sigma; }
            set
            {
                sigma = value;
                // For example, Sigma 1.8 passes about 0.7836; a Sigma of 0 divides in double and
                // yields infinity rather than throwing.
                coefficients = IIRFilter2d.SecondOrderCoeff(1.410474 / sigma, filterType);
            }
        }

        public IirFilterType FilterType
        {
            get { return filterType; }
            set
            {
                filterType = value;
                // Setting FilterType before Sigma computes the coefficients with sigma still 0,
                // but the later Sigma setter recomputes them, so either order ends with
                // coefficients for the final pair.
                coefficients = IIRFilter2d.SecondOrderCoeff(1.410474 / sigma, filterType);
            }
        }
        #endregion properties

        #region methods

        public override void Execute()
        {
            IIRFilter2d iir = new IIRFilter2d();

            iir.FilterType = filterType;
            iir.Coefficients = coefficients;
            // The filter runs over all dimensions at once, unlike Gradient2dSpecialized, which
            // works on one axis per run.
            iir.Dimension = ProcessingDimensions.All;

            iir.Execute(Input, Output);
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return pixelType == PixelType.Gray32Float;
        }
        #endregion methods
    }
}

/*
 * Contour enhancement (high pass boost): each value plus Strength percent of its difference to the
 * mean of its eight neighbours, v + Strength / 100 * (v - mean).
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    public class EnhanceContour2d : GradientFilter2d
    {
        public EnhanceContour2d()
        {
        }

        public EnhanceContour2d(NormalizeMode normalization)
        {
            Normalization = normalization;
        }

        /// <summary>
        /// Gets or sets the boost in percent (50 to 100 in the analysis functions).
        /// </summary>
        public int Strength { get; set; }

        protected override double Compute(double[] window)
        {
            double sum = 0;
            for (int i = 0; i < 9; i++)
            {
                if (i != 4)
                {
                    sum += window[i];
                }
            }

            double v = window[4];
            return v + Strength / 100.0 * (v - sum / 8);
        }
    }
}

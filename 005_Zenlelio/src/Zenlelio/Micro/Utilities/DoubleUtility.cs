using System;
using System.Collections.Generic;

namespace Zenlelio.Micro.Utilities
{
    /// <summary>
    /// Comparisons of doubles within the rounding error of their computation, and the shape of
    /// lists of doubles (positions of a stack, a time series…).
    /// </summary>
    public static class DoubleUtility
    {
        /// <summary>
        /// The relative rounding error that two doubles may differ by and still count as equal.
        /// </summary>
        private const double Epsilon = 2.2204460492503131e-016;

        /// <summary>
        /// Tells whether two values are equal within their rounding error.
        /// </summary>
        public static bool AreClose(this double value1, double value2)
        {
            if (value1 == value2)
            {
                return true;
            }

            double tolerance = (Math.Abs(value1) + Math.Abs(value2) + 10.0) * Epsilon;
            double delta = value1 - value2;
            return -tolerance < delta && tolerance > delta;
        }

        /// <summary>
        /// Tells whether a value is zero within its rounding error.
        /// </summary>
        public static bool IsZero(this double value)
        {
            return Math.Abs(value) < 10.0 * Epsilon;
        }

        /// <summary>
        /// Tells whether <paramref name="value1"/> is less than <paramref name="value2"/> and not
        /// close to it.
        /// </summary>
        public static bool LessThan(this double value1, double value2)
        {
            return value1 < value2 && !AreClose(value1, value2);
        }

        /// <summary>
        /// Tells whether <paramref name="value1"/> is less than or close to <paramref name="value2"/>.
        /// </summary>
        public static bool LessThanOrClose(this double value1, double value2)
        {
            return value1 < value2 || AreClose(value1, value2);
        }

        /// <summary>
        /// Tells how the values follow each other: ascending, descending or constant (each also
        /// monotonic), with equal steps (linear), or with a trend (the fitted line is not flat).
        /// </summary>
        /// <param name="values">The values.</param>
        /// <param name="epsilon">Differences up to this size count as zero.</param>
        /// <param name="allowEqualNeighbours">Whether equal neighbours keep a list ascending or descending.</param>
        public static ListCategory Analyze(IList<double> values, double epsilon, bool allowEqualNeighbours)
        {
            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }

            ListCategory category = 0;
            if (values.Count < 2)
            {
                return ListCategory.Constant | ListCategory.Monotonic | ListCategory.Linear;
            }

            bool ascending = true;
            bool descending = true;
            bool constant = true;
            bool linear = true;
            double firstStep = values[1] - values[0];
            for (int i = 1; i < values.Count; i++)
            {
                double step = values[i] - values[i - 1];
                bool equal = Math.Abs(step) <= epsilon;
                if (!equal)
                {
                    constant = false;
                }

                if (step < -epsilon || (equal && !allowEqualNeighbours))
                {
                    ascending = false;
                }

                if (step > epsilon || (equal && !allowEqualNeighbours))
                {
                    descending = false;
                }

                if (Math.Abs(step - firstStep) > Math.Max(epsilon, Math.Abs(firstStep) * 1e-9))
                {
                    linear = false;
                }
            }

            if (constant)
            {
                category |= ListCategory.Constant | ListCategory.Monotonic;
            }
            else if (ascending)
            {
                category |= ListCategory.Ascending | ListCategory.Monotonic;
            }
            else if (descending)
            {
                category |= ListCategory.Descending | ListCategory.Monotonic;
            }

            if (linear)
            {
                category |= ListCategory.Linear;
            }

            if (Math.Abs(LinearTrendCoefficients(values)[0]) > epsilon)
            {
                category |= ListCategory.Trend;
            }

            return category;
        }

        /// <summary>
        /// Fits a line through the values over their indices (least squares).
        /// </summary>
        /// <returns>The slope (the step from one value to the next) and the value at index 0.</returns>
        public static double[] LinearTrendCoefficients(IList<double> values)
        {
            if (values == null || values.Count == 0)
            {
                throw new ArgumentException("The list must hold a value.", nameof(values));
            }

            int count = values.Count;
            if (count == 1)
            {
                return new[] { 0.0, values[0] };
            }

            double meanIndex = (count - 1) / 2.0;
            double meanValue = 0;
            foreach (double value in values)
            {
                meanValue += value;
            }

            meanValue /= count;
            double covariance = 0;
            double variance = 0;
            for (int i = 0; i < count; i++)
            {
                covariance += (i - meanIndex) * (values[i] - meanValue);
                variance += (i - meanIndex) * (i - meanIndex);
            }

            double slope = covariance / variance;
            return new[] { slope, meanValue - slope * meanIndex };
        }
    }
}

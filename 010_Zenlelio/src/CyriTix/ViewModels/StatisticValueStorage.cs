/*
 * Holds fourteen statistical measures as settable properties and lets a caller read them either by
 * name or by numeric position through GetProperty, so a list of positions can be mapped to
 * measures. Every measure defaults to zero until it is set, and nothing here computes them.
 */
using System;

namespace CyriTix.ViewModels
{
    public class StatisticValueStorage
    {
        /// <summary>
        /// Gets the statistic value at the given position.
        /// </summary>
        /// <param name="orderNum"></param>
        /// <returns>return double value or -1</returns>
        public double GetProperty(int orderNum)
        {
            // Positions outside 0 to 13, including negative ones, fall through the switch and
            // return this -1. Because a measure may itself hold -1 (a skewness of -1, say), the
            // result alone cannot tell the two cases apart.
            double ret = -1d;
            // The order is fixed: GetProperty(2) returns StdDev, GetProperty(6) returns Minimum
            // and GetProperty(13) returns Overflow. Reordering the cases changes what every
            // caller's position means.
            switch (orderNum)
            {
                case 0:
                    ret = ArithmeticMean;
                    break;
                case 1:
                    ret = Variance;
                    break;
                case 2:
                    ret = StdDev;
                    break;
                case 3:
                    ret = GeometricMean;
                    break;
                case 4:
                    ret = GeometricStdDev;
                    break;
                case 5:
                    ret = Median;
                    break;
                case 6:
                    ret = Minimum;
                    break;
                case 7:
                    ret = Maximum;
                    break;
                case 8:
                    ret = Sum;
                    break;
                case 9:
                    ret = Skewness;
                    break;
                case 10:
                    ret = Kurtosis;
                    break;
                // The last three positions read Underflow, InRange and Overflow, so a caller
                // iterating from 0 to 13 gets the ordinary measures first and these three at the
                // end.
                case 11:
                    ret = Underflow;
                    break;
                case 12:
                    ret = InRange;
                    break;
                case 13:
                    ret = Overflow;
                    break;
            }

            return ret;
        }
        /// <summary>
        /// Arithmetic Mean
        /// </summary>
        public double ArithmeticMean { get; set; }
        /// <summary>
        /// Variance
        /// </summary>
        public double Variance { get; set; }
        /// <summary>
        /// Standard Dev
        /// </summary>
        public double StdDev { get; set; }
        /// <summary>
        /// Geo Mean
        /// </summary>
        public double GeometricMean { get; set; }
        /// <summary>
        /// Geo Std Dev
        /// </summary>
        public double GeometricStdDev { get; set; }
        /// <summary>
        /// Median
        /// </summary>
        public double Median { get; set; }
        /// <summary>
        /// Min
        /// </summary>
        public double Minimum { get; set; }
        /// <summary>
        /// Max
        /// </summary>
        public double Maximum { get; set; }
        /// <summary>
        /// Sum
        /// </summary>
        public double Sum { get; set; }
        /// <summary>
        /// Skewness
        /// </summary>
        public double Skewness { get; set; }
        /// <summary>
        /// Kurtosis
        /// </summary>
        public double Kurtosis { get; set; }
        /// <summary>
        /// Underflow
        /// </summary>
        public double Underflow { get; set; }
        /// <summary>
        /// In Range
        /// </summary>
        public double InRange { get; set; }
        /// <summary>
        /// Overflow
        /// </summary>
        public double Overflow { get; set; }
    }
}

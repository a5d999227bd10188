/*
 * Statistics from power sums, as the measurers accumulate them: sums[k] (or sum0, sum1, sum2) is
 * the sum of value^k over the measured pixels, so sums[0] is their count. Mean, standard deviation
 * (of the population: divided by the count), skewness (third central moment over std^3) and
 * kurtosis (fourth central moment over std^4) follow from the first sums. Clip keeps a lower
 * threshold at or below the upper one.
 */
using System;

namespace Zenlelio.Micro.Analyzing
{
    internal static class Calc
    {
        public static double Mean(double sum0, double sum1)
        {
            return sum1 / sum0;
        }

        public static void Mean(out double mean, double[] sums)
        {
            mean = Mean(sums[0], sums[1]);
        }

        public static double Std(double sum0, double sum1, double sum2)
        {
            double mean = sum1 / sum0;
            return Math.Sqrt(Math.Max(0.0, sum2 / sum0 - mean * mean));
        }

        public static void MeanStd(out double mean, out double std, double sum0, double sum1, double sum2)
        {
            mean = sum1 / sum0;
            std = Std(sum0, sum1, sum2);
        }

        public static void MeanStd(out double mean, out double std, double[] sums)
        {
            MeanStd(out mean, out std, sums[0], sums[1], sums[2]);
        }

        public static void MeanStdSkew(out double mean, out double std, out double skewness, double[] sums)
        {
            MeanStd(out mean, out std, sums);
            double n = sums[0];
            // Third central moment: E[x^3] - 3 mean E[x^2] + 2 mean^3.
            double m3 = sums[3] / n - 3 * mean * sums[2] / n + 2 * mean * mean * mean;
            skewness = std > 0 ? m3 / (std * std * std) : 0.0;
        }

        public static void MeanStdSkewKurt(out double mean, out double std, out double skewness, out double kurtosis, double[] sums)
        {
            MeanStdSkew(out mean, out std, out skewness, sums);
            double n = sums[0];
            double mean2 = mean * mean;
            // Fourth central moment: E[x^4] - 4 mean E[x^3] + 6 mean^2 E[x^2] - 3 mean^4.
            double m4 = sums[4] / n - 4 * mean * sums[3] / n + 6 * mean2 * sums[2] / n - 3 * mean2 * mean2;
            double variance = std * std;
            kurtosis = variance > 0 ? m4 / (variance * variance) : 0.0;
        }

        public static double Clip(double low, double high)
        {
            return Math.Min(low, high);
        }
    }
}

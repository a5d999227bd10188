// Stand-in for the device host's ApoTome helpers: the depth of the optical section that the projected grid gives, the
// grid's sharpness in a profile, the bars of a grid profile and the tick step of the calibration diagrams.
using System;

namespace Zenlelio.Micro.Devices.ApoTome
{
    public static class ApoTomeUtilities
    {
        /// <summary>
        /// Period of the grid in the sample (µm) and depth (FWHM, µm) of the optical section. The
        /// grid of the given lines per millimetre is imaged into the sample through the objective and
        /// the stand; its contrast is lost once the defocus blur (2 z tan α) reaches half a period,
        /// so the section spans p / (2 tan α), and it is never thinner than the confocal-like limit
        /// 0.88 λ / (n - √(n² - NA²)). Wavelength in nanometres. False for values that give no section.
        /// </summary>
        public static bool DepthFormula(double wavelength, double refractiveIndex, double numericalAperture, double objectiveMagnification,
            double standMagnification, double gridLinesPerMillimeter, out double gridPeriod, out double opticalSectionDepth)
        {
            gridPeriod = 0d;
            opticalSectionDepth = 0d;
            if (!(gridLinesPerMillimeter > 0) || !(objectiveMagnification > 0) || !(standMagnification > 0))
            {
                return false;
            }

            gridPeriod = 1000d / (gridLinesPerMillimeter * objectiveMagnification * standMagnification);
            return GridSection.Depth(wavelength, refractiveIndex, numericalAperture, gridPeriod, out opticalSectionDepth);
        }

        /// <summary>
        /// What a calibration diagram holds: grid sharpness over the grid focus position, or the
        /// brightness of the phase difference image over the full phase.
        /// </summary>
        public enum DiagramDataType
        {
            Grid,
            Phase
        }

        /// <summary>
        /// Sharpness of the projected grid in a profile across its lines: the modulation depth of the
        /// component at the grid period, 2 |F(1/period)| / (N mean), in percent, over the whole periods
        /// the profile holds. -1 when the profile holds less than one period or has no positive mean.
        /// </summary>
        public static double ApoTomeSharpnessMeaseure(double[] profile, double gratingPeriod)
        {
            if (profile == null || !(gratingPeriod > 0) || profile.Length < gratingPeriod)
            {
                return -1d;
            }

            int periods = (int)(profile.Length / gratingPeriod);
            int count = Math.Max(1, (int)Math.Round(periods * gratingPeriod));
            count = Math.Min(count, profile.Length);
            double mean = 0d;
            for (int i = 0; i < count; i++)
            {
                mean += profile[i];
            }

            mean /= count;
            if (!(mean > 0))
            {
                return -1d;
            }

            double re = 0d, im = 0d;
            for (int i = 0; i < count; i++)
            {
                double phase = 2d * Math.PI * i / gratingPeriod;
                re += (profile[i] - mean) * Math.Cos(phase);
                im -= (profile[i] - mean) * Math.Sin(phase);
            }

            return 100d * 2d * Math.Sqrt(re * re + im * im) / (count * mean);
        }

        /// <summary>
        /// Finds the bars of a grid profile: runs of at least minBarLength samples on the dark side
        /// (bright side when invert) of the threshold midway between the profile's least and greatest
        /// value, whose depth below the mean of their two neighbouring bright levels reaches
        /// minContrast (absolute: in profile units; else a fraction of the profile's spread).
        /// streamlined smooths the profile over three samples first. Each bar's position (in
        /// samples from the profile start) goes to result: the centre of its run when skipRefine,
        /// else the centre of its depth (depth-weighted mean). count is the number of bars found.
        /// </summary>
        public static void Edgepoints(double[] profile, int length, bool absolute, bool invert, bool streamlined, int minBarLength,
            double minContrast, bool skipRefine, ref int count, ref double[] result)
        {
            count = 0;
            if (profile == null || result == null)
            {
                return;
            }

            int n = Math.Min(length, profile.Length);
            if (n < 1)
            {
                return;
            }

            double[] values = new double[n];
            for (int i = 0; i < n; i++)
            {
                double v = streamlined
                    ? (profile[Math.Max(0, i - 1)] + profile[i] + profile[Math.Min(n - 1, i + 1)]) / 3d
                    : profile[i];
                values[i] = invert ? -v : v;
            }

            double min = values[0], max = values[0];
            for (int i = 1; i < n; i++)
            {
                min = Math.Min(min, values[i]);
                max = Math.Max(max, values[i]);
            }

            double spread = max - min;
            if (!(spread > 0))
            {
                return;
            }

            double threshold = (min + max) / 2d;
            double needed = absolute ? minContrast : minContrast * spread;
            int start = -1;
            for (int i = 0; i <= n; i++)
            {
                bool dark = i < n && values[i] < threshold;
                if (dark && start < 0)
                {
                    start = i;
                }
                else if (!dark && start >= 0)
                {
                    int end = i - 1;
                    if (end - start + 1 >= Math.Max(1, minBarLength) && count < result.Length)
                    {
                        double left = BrightLevel(values, start - 1, -1, threshold);
                        double right = BrightLevel(values, end + 1, 1, threshold);
                        double level = double.IsNaN(left) ? right : double.IsNaN(right) ? left : (left + right) / 2d;
                        double bottom = values[start];
                        double weight = 0d, sum = 0d;
                        for (int k = start; k <= end; k++)
                        {
                            bottom = Math.Min(bottom, values[k]);
                            double depth = level - values[k];
                            if (depth > 0)
                            {
                                weight += depth;
                                sum += depth * k;
                            }
                        }

                        if (!double.IsNaN(level) && level - bottom >= needed)
                        {
                            result[count++] = (skipRefine || !(weight > 0)) ? (start + end) / 2d : sum / weight;
                        }
                    }

                    start = -1;
                }
            }
        }

        /// <summary>The greatest value of the bright run next to a bar (NaN at the profile's edge).</summary>
        private static double BrightLevel(double[] values, int from, int direction, double threshold)
        {
            double level = double.NaN;
            for (int i = from; i >= 0 && i < values.Length && values[i] >= threshold; i += direction)
            {
                level = double.IsNaN(level) ? values[i] : Math.Max(level, values[i]);
            }

            return level;
        }

        /// <summary>
        /// Tick step of a diagram axis from min to max: the least of 1, 2, 5, 10, 20, 50 ... that
        /// divides the range into at most 10 steps. False when the range is empty.
        /// </summary>
        public static bool OptimumScaling(int min, int max, out int step)
        {
            step = 1;
            long range = (long)max - min;
            if (range <= 0)
            {
                return false;
            }

            long decade = 1;
            while (true)
            {
                foreach (int factor in new[] { 1, 2, 5 })
                {
                    if (range <= 10L * factor * decade)
                    {
                        step = (int)(factor * decade);
                        return true;
                    }
                }

                decade *= 10;
            }
        }
    }
}

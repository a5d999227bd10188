/*
 * The histogram rules of ThresholdBase that AssignAutoThresholdValues and ThresholdAutomatic2d
 * call: GetThresholds picks a threshold bin of one band's histogram by the chosen method and
 * turns it into a lower limit; the upper limit is the top of the data (objects are the bright
 * pixels). Bins are pixel values for unscaled integer histograms; scaled or float histograms
 * spread their bins evenly from the histogram's Minimum to its Maximum.
 */
using System;
using Zenlelio.Micro.Processing.Primitives;

namespace Zenlelio.Micro.Processing
{
	public abstract partial class ThresholdBase
	{
		/// <summary>
		/// Lower and upper limits for one band. <paramref name="isComplete"/> tells whether the
		/// histogram holds every pixel: then the upper limit is the highest value found, else (a
		/// sample) the top of the histogram's range.
		/// </summary>
		public static void GetThresholds(Histogram histogram, ThresholdingMethod method, bool isFloat, bool isComplete, out double low, out double high)
		{
			ulong[] bins = histogram.GetArray();
			int length = bins.Length;
			bool spread = isFloat || histogram.IsScaled;
			double min = histogram.Minimum;
			double step = length > 1 ? (histogram.Maximum - histogram.Minimum) / (length - 1) : 0.0;
			Func<int, double> value = i => spread ? min + i * step : i;

			int first = 0, last = length - 1;
			while (first < length && bins[first] == 0) first++;
			while (last >= 0 && bins[last] == 0) last--;
			if (first > last)
			{
				low = value(0);
				high = value(Math.Max(0, length - 1));
				return;
			}

			int t;
			switch (method)
			{
				case ThresholdingMethod.MaximumPeak:
					t = PeakBin(bins, first, last);
					break;
				case ThresholdingMethod.IsoData:
					t = IsoDataBin(bins, first, last);
					break;
				case ThresholdingMethod.TriangleThreshold:
					t = TriangleBin(bins, first, last);
					break;
				case ThresholdingMethod.ThreeSigmaThreshold:
					t = ThreeSigmaBin(bins, first, last);
					break;
				default:
					t = OtsuBin(bins, first, last);
					break;
			}

			low = value(t);
			high = isComplete ? value(last) : value(length - 1);
		}

		private static int PeakBin(ulong[] bins, int first, int last)
		{
			int peak = first;
			for (int i = first; i <= last; i++)
				if (bins[i] > bins[peak]) peak = i;
			return peak;
		}

		/// <summary>
		/// The bin that maximises the variance between the classes below and from it on.
		/// </summary>
		private static int OtsuBin(ulong[] bins, int first, int last)
		{
			double total = 0, sum = 0;
			for (int i = first; i <= last; i++) { total += bins[i]; sum += (double)i * bins[i]; }
			double weightBelow = 0, sumBelow = 0, best = -1;
			int t = first;
			for (int i = first; i < last; i++)
			{
				weightBelow += bins[i];
				sumBelow += (double)i * bins[i];
				double weightAbove = total - weightBelow;
				if (weightBelow == 0 || weightAbove == 0) continue;
				double meanBelow = sumBelow / weightBelow;
				double meanAbove = (sum - sumBelow) / weightAbove;
				double between = weightBelow * weightAbove * (meanBelow - meanAbove) * (meanBelow - meanAbove);
				if (between > best) { best = between; t = i + 1; }
			}
			return t;
		}

		/// <summary>
		/// Starts at the mean and moves the threshold to the midpoint of the two class means until
		/// it stays put.
		/// </summary>
		private static int IsoDataBin(ulong[] bins, int first, int last)
		{
			double total = 0, sum = 0;
			for (int i = first; i <= last; i++) { total += bins[i]; sum += (double)i * bins[i]; }
			int t = (int)Math.Round(sum / total);
			for (int iteration = 0; iteration < 256; iteration++)
			{
				double wBelow = 0, sBelow = 0;
				for (int i = first; i < t; i++) { wBelow += bins[i]; sBelow += (double)i * bins[i]; }
				double wAbove = total - wBelow;
				if (wBelow == 0 || wAbove == 0) break;
				int next = (int)Math.Round((sBelow / wBelow + (sum - sBelow) / wAbove) / 2.0);
				if (next == t) break;
				t = next;
			}
			return Math.Max(first, Math.Min(last, t));
		}

		/// <summary>
		/// The bin farthest from the line between the peak and the end of the longer tail.
		/// </summary>
		private static int TriangleBin(ulong[] bins, int first, int last)
		{
			int peak = PeakBin(bins, first, last);
			int end = (last - peak) >= (peak - first) ? last : first;
			if (end == peak) return peak;
			double dx = end - peak, dy = (double)bins[end] - bins[peak];
			double norm = Math.Sqrt(dx * dx + dy * dy);
			int t = peak;
			double best = -1;
			int stepDir = end > peak ? 1 : -1;
			for (int i = peak; i != end; i += stepDir)
			{
				double distance = Math.Abs(dy * (i - peak) - dx * ((double)bins[i] - bins[peak])) / norm;
				if (distance > best) { best = distance; t = i; }
			}
			return t;
		}

		/// <summary>
		/// Mean plus three standard deviations of the histogram, within the occupied bins.
		/// </summary>
		private static int ThreeSigmaBin(ulong[] bins, int first, int last)
		{
			double total = 0, sum = 0, sum2 = 0;
			for (int i = first; i <= last; i++) { total += bins[i]; sum += (double)i * bins[i]; sum2 += (double)i * i * bins[i]; }
			double mean = sum / total;
			double sd = Math.Sqrt(Math.Max(0, sum2 / total - mean * mean));
			return Math.Max(first, Math.Min(last, (int)Math.Round(mean + 3 * sd)));
		}
	}
}

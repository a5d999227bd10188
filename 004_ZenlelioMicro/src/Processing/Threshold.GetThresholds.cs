/*
 * The histogram rules of ThresholdBase that AssignAutoThresholdValues and ThresholdAutomatic2d
 * call: GetThresholds picks a threshold bin of one band's histogram by the chosen method (peak,
 * Otsu, triangle and three sigma through ThresholdBase's Calculate methods, IsoData here) and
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

			// The rules work on bin indices: the upper limit is the last occupied bin of a complete
			// histogram, else the last bin.
			double top = isComplete ? last : length - 1;
			double lowBin, highBin;
			switch (method)
			{
				case ThresholdingMethod.MaximumPeak:
					CalculateMaximumPeak(bins, last + 1, top, out lowBin, out highBin);
					break;
				case ThresholdingMethod.IsoData:
					lowBin = IsoDataBin(bins, first, last);
					highBin = top;
					break;
				case ThresholdingMethod.TriangleThreshold:
					CalculateTriangleThreshold(bins, last + 1, top, out lowBin, out highBin);
					break;
				case ThresholdingMethod.ThreeSigmaThreshold:
					double total = 0, sum = 0, sum2 = 0;
					for (int i = first; i <= last; i++) { total += bins[i]; sum += (double)i * bins[i]; sum2 += (double)i * i * bins[i]; }
					double mean = sum / total;
					CalculateThreeSigma(mean, Math.Sqrt(Math.Max(0, sum2 / total - mean * mean)), top, out lowBin, out highBin);
					break;
				default:
					double count = 0;
					for (int i = first; i <= last; i++) count += bins[i];
					CalculateOtsu(bins, last + 1, count, top, out lowBin, out highBin);
					break;
			}

			low = value((int)Math.Round(lowBin));
			high = value((int)highBin);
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
	}
}

// Added (absent from the first commit): the computing half of TolerantStatistics: minimum, maximum, sum and count of an image's pixels, leaving out those further than Tolerance standard deviations from the mean (outliers such as hot pixels).
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
	public partial class TolerantStatistics
	{
		/// <summary>
		/// The statistics of the image: one per colour component (blue, green, red), or one over all components
		/// with StatisticsEvaluationMode.Absolute.
		/// </summary>
		public static TolerantStatistics[] CalculateFromImageData(Image2d image, StatisticsEvaluationMode mode)
		{
			int components = PixelHelper.GetComponentCount(image.PixelType);
			// Absolute mode pools every component of every pixel into one array, so a 10 × 10
			// Bgr24 image gives one array of 300 values; otherwise each component gets its own
			// array of 100.
			int channels = mode == StatisticsEvaluationMode.Absolute ? 1 : components;
			double[][] values = new double[channels][];
			int pixels = image.Width * image.Height;
			for (int c = 0; c < channels; c++)
			{
				values[c] = new double[channels == 1 ? pixels * components : pixels];
			}

			ReadComponents(image, components, channels, values);
			double limit = Tolerance;
			TolerantStatistics[] result = new TolerantStatistics[channels];
			for (int c = 0; c < channels; c++)
			{
				TolerantStatistics statistics = new TolerantStatistics();
				// Mean and standard deviation come from one pass over the sum and the sum of
				// squares.
				double mean = 0, squares = 0;
				foreach (double v in values[c])
				{
					mean += v;
					squares += v * v;
				}

				int n = values[c].Length;
				mean = n > 0 ? mean / n : 0;
				// Math.Max keeps rounding from making the variance slightly negative, which
				// Math.Sqrt would turn into NaN.
				double sigma = n > 0 ? Math.Sqrt(Math.Max(0, squares / n - mean * mean)) : 0;
				foreach (double v in values[c])
				{
					// A value is dropped only when Tolerance and sigma are both positive, so
					// Tolerance 0 or a uniform channel keeps every value; with mean 100, sigma 10
					// and Tolerance 3, values below 70 or above 130 are dropped.
					if (limit > 0 && sigma > 0 && Math.Abs(v - mean) > limit * sigma)
					{
						continue;
					}

					statistics.min = Math.Min(statistics.min, v);
					statistics.max = Math.Max(statistics.max, v);
					statistics.sum += v;
					statistics.count++;
				}

				// When no value is kept, as for an empty image, isValid is false and min, max and
				// sum keep their initial values.
				statistics.isValid = statistics.count > 0;
				result[c] = statistics;
			}

			return result;
		}

		private static unsafe void ReadComponents(Image2d image, int components, int channels, double[][] values)
		{
			// BeginAccess and EndAccess bracket the use of the raw line pointers; finally ends
			// access even when an unsupported pixel type throws.
			image.BeginAccess();
			try
			{
				byte** lines = (byte**)image.GetDataLines();
				// i counts pixels across rows, so pooled values follow the image row by row with
				// components interleaved as in memory.
				int i = 0;
				for (int y = 0; y < image.Height; y++)
				{
					for (int x = 0; x < image.Width; x++, i++)
					{
						for (int c = 0; c < components; c++)
						{
							int index = x * components + c;
							double v;
							switch (image.PixelType)
							{
								case PixelType.Gray8:
								case PixelType.Bgr24:
								case PixelType.Bgra32:
									v = lines[y][index];
									break;
								case PixelType.Gray16:
								case PixelType.Bgr48:
									v = ((ushort*)lines[y])[index];
									break;
								case PixelType.Gray32:
									v = ((int*)lines[y])[index];
									break;
								case PixelType.Gray32Float:
								case PixelType.Bgr96Float:
									v = ((float*)lines[y])[index];
									break;
								default:
									// Types not listed, such as the complex type, throw
									// NotSupportedException.
									throw new NotSupportedException("Pixel type " + image.PixelType);
							}

							if (channels == 1)
							{
								values[0][i * components + c] = v;
							}
							else
							{
								values[c][i] = v;
							}
						}
					}
				}
			}
			finally
			{
				image.EndAccess();
			}
		}
	}
}

/*
 * The local intensity weights of the SIM reconstruction (local-intensity correction): each
 * phase image but the last is scaled, pixel by pixel, so that its local mean over one grating
 * period matches that of the last phase; the regularisation epsilon (relative to the mean
 * intensity) keeps dark regions from large weights.
 */
using System;
using System.Threading.Tasks;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
	public partial class ApoTomeProcessing2d
	{
		private static void GetSABCWeightsArrayNoTiling(Image2d[] inputArray, Image2d[] weightsArray, double[] correctionWeights, float epsilon, double gratingPeriod, ExecutionSiteHelper siteHelper, bool useTPL)
		{
			GetSABCWeightsArrayNoTiling(
				Array.ConvertAll(inputArray, image => image.Data),
				Array.ConvertAll(weightsArray, image => image.Data),
				correctionWeights, epsilon, gratingPeriod, siteHelper, useTPL);
		}

		/// <summary>
		/// weight_i = (m_last + eps M) / (m_i + eps M), with m the mean over a square window of one
		/// grating period around the pixel (moved inside the image at its edges, so that it always
		/// spans whole periods), M the mean of the last phase,
		/// written into weightsDataArray[i] (Gray32Float, the input's size) for i = 0..P-2. The
		/// global correction weights stay with the reconstruction, which multiplies them in.
		/// </summary>
		private static void GetSABCWeightsArrayNoTiling(Image2dData[] inputDataArray, Image2dData[] weightsDataArray, double[] correctionWeights, float epsilon, double gratingPeriod, ExecutionSiteHelper siteHelper, bool useTPL)
		{
			int width = inputDataArray[0].Width;
			int height = inputDataArray[0].Height;
			int length = Math.Max(1, (int)(gratingPeriod + 0.5));
			int last = inputDataArray.Length - 1;

			double[,] reference = GetIntegral(inputDataArray[last], width, height);
			double mean = reference[height, width] / Math.Max(1.0, (double)width * height);
			double regularisation = epsilon * mean;

			for (int i = 0; i < last && i < weightsDataArray.Length; i++)
			{
				double[,] integral = GetIntegral(inputDataArray[i], width, height);
				Image2dData weights = weightsDataArray[i];
				Action<int> row = y =>
				{
					int y0 = Math.Max(0, Math.Min(y - length / 2, height - length));
					int y1 = Math.Min(height, y0 + length);
					for (int x = 0; x < Math.Min(width, weights.Width); x++)
					{
						int x0 = Math.Max(0, Math.Min(x - length / 2, width - length));
						int x1 = Math.Min(width, x0 + length);
						double area = (double)(x1 - x0) * (y1 - y0);
						double localReference = BoxSum(reference, x0, y0, x1, y1) / area;
						double local = BoxSum(integral, x0, y0, x1, y1) / area;
						double weight = (local + regularisation) > 0 ? (localReference + regularisation) / (local + regularisation) : 1.0;
						SetWeight(weights, x, y, (float)weight);
					}
				};

				if (useTPL)
				{
					Parallel.For(0, Math.Min(height, weights.Height), row);
				}
				else
				{
					for (int y = 0; y < Math.Min(height, weights.Height); y++)
					{
						row(y);
					}
				}
			}
		}

		/// <summary>
		/// Summed-area table: s[y, x] = sum of the pixels above and left of (x, y).
		/// </summary>
		private static unsafe double[,] GetIntegral(Image2dData data, int width, int height)
		{
			var sum = new double[height + 1, width + 1];
			for (int y = 0; y < height; y++)
			{
				byte* line = ((byte**)data.dataLines)[y];
				double rowSum = 0;
				for (int x = 0; x < width; x++)
				{
					switch (data.PixelType)
					{
						case PixelType.Gray8:
							rowSum += line[x];
							break;
						case PixelType.Gray16:
							rowSum += ((ushort*)line)[x];
							break;
						case PixelType.Gray32Float:
							rowSum += ((float*)line)[x];
							break;
						default:
							throw new NotSupportedException(data.PixelType.ToString());
					}

					sum[y + 1, x + 1] = sum[y, x + 1] + rowSum;
				}
			}

			return sum;
		}

		private static double BoxSum(double[,] sum, int x0, int y0, int x1, int y1)
		{
			return sum[y1, x1] - sum[y0, x1] - sum[y1, x0] + sum[y0, x0];
		}

		private static unsafe void SetWeight(Image2dData data, int x, int y, float weight)
		{
			((float*)((byte**)data.dataLines)[y])[x] = weight;
		}
	}
}

/*
 * The computing half of the SIM reconstruction: least-squares separation of the orders of the
 * phase images, I = R c with the reconstruction matrix R of the phase angles, so
 * c = (R^T R)^-1 R^T I (standard definition), with the correction weights (per phase) and the
 * SABC weights (per pixel, one plane per phase but the last) applied to the phase values first.
 * Order 0 is c0 (the widefield image), order k >= 1 the amplitude of harmonic n = 2k - 1, whose
 * cosine and sine columns of R carry the factor 1/n: |(c[2k-1], c[2k])| / n. Linear
 * reconstruction projects that harmonic on the known grating phase n (omega x + start phase)
 * instead of taking its amplitude.
 */
using System;
using System.Threading.Tasks;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Numerics;

namespace Zenlelio.Micro.Processing
{
	public partial class SimReconstruction
	{
		/// <summary>
		/// Guards the merge of the ranges of reconstructions that run side by side.
		/// </summary>
		private readonly object minMaxLock = new object();

		/// <summary>
		/// Reconstructs the given order of the phase images into outputData, converted (rounded and
		/// clipped) to its pixel type.
		/// </summary>
		public void ReconstructImageData(Image2dData[] inputDataArray, Image2dData[] weightsDataArray, Image2dData outputData, int order, bool linear, bool isSideBySide, bool useTPL = true)
		{
			if (isSideBySide)
			{
				throw new NotSupportedException("Not yet implemented.");
			}

			Image2d[] orders = GetSeparatedOrders(inputDataArray, weightsDataArray, order, linear, useTPL);
			try
			{
				using (new ImageDataLock(orders))
				{
					ForRows(outputData.Height, useTPL, y =>
					{
						for (int x = 0; x < outputData.Width; x++)
						{
							WriteValue(outputData, x, y, OrderValue(orders, order, linear, x, y));
						}
					});
				}
			}
			finally
			{
				DisposeAll(orders);
			}
		}

		/// <summary>
		/// Reconstructs the given order and widens the normalization ranges (widefield for order 0,
		/// sectioned else) by its minimum and maximum; writes no image.
		/// </summary>
		public void ReconstructionMinMax(Image2dData[] inputDataArray, Image2dData[] weightsDataArray, int order, bool linear, bool isSideBySide, bool useTPL = true)
		{
			using (Image2d image2d = ReconstructImageDataMinMax(inputDataArray, weightsDataArray, order, linear, isSideBySide, useTPL))
			using (new ImageDataLock(image2d))
			{
				float minimum = float.MaxValue;
				float maximum = float.MinValue;
				for (int y = 0; y < image2d.Data.Height; y++)
				{
					for (int x = 0; x < image2d.Data.Width; x++)
					{
						float v = (float)ReadValue(image2d.Data, x, y);
						minimum = Math.Min(minimum, v);
						maximum = Math.Max(maximum, v);
					}
				}

				SimNormalizationInfo range = this.normalizeInfo;
				range.Initialize();
				if (order == 0)
				{
					range.MinWidefield = minimum;
					range.MaxWidefield = maximum;
				}
				else
				{
					range.MinSectioned = minimum;
					range.MaxSectioned = maximum;
				}

				lock (this.minMaxLock)
				{
					this.normalizeInfo.UpdateMinMax(range);
				}
			}
		}

		/// <summary>
		/// The reconstruction of the given order as a new Gray32Float image of the input's size.
		/// </summary>
		public Image2d ReconstructImageDataMinMax(Image2dData[] inputDataArray, Image2dData[] weightsDataArray, int order, bool linear, bool isSideBySide, bool useTPL)
		{
			var image2d = new Image2d(inputDataArray[0].Width, inputDataArray[0].Height, PixelType.Gray32Float);
			using (new ImageDataLock(image2d))
			{
				ReconstructImageData(inputDataArray, weightsDataArray, image2d.Data, order, linear, isSideBySide, useTPL);
			}

			return image2d;
		}

		/// <summary>
		/// The 1D form (a profile per phase): the given order at every sample, x being the sample
		/// index for linear reconstruction.
		/// </summary>
		public float[] ReconstructArray(float[][] data, int order, bool linear, bool isSideBySide)
		{
			if (isSideBySide)
			{
				throw new NotSupportedException("Not yet implemented.");
			}

			CheckOrder(order, linear);
			Matrix projection = GetProjection();
			int length = data[0].Length;
			var result = new float[length];
			var values = new double[data.Length];
			for (int x = 0; x < length; x++)
			{
				for (int i = 0; i < data.Length; i++)
				{
					values[i] = CorrectionWeights[i] * data[i][x];
				}

				result[x] = (float)OrderValue(Solve(projection, values), order, linear, x);
			}

			return result;
		}

		private Image2d[] SeparateImageData(Image2dData[] inputDataArray)
		{
			return Separate(inputDataArray, null, false);
		}

		private Image2d[] SeparateImageData(Image2dData[] inputDataArray, Image2dData[] weightsDataArray)
		{
			return Separate(inputDataArray, weightsDataArray, false);
		}

		private Image2d[] SeparateImageDataParallel(Image2dData[] inputDataArray)
		{
			return Separate(inputDataArray, null, true);
		}

		private Image2d[] SeparateImageDataParallel(Image2dData[] inputDataArray, Image2dData[] weightsDataArray)
		{
			return Separate(inputDataArray, weightsDataArray, true);
		}

		/// <summary>
		/// Writes the source reconstruction, mapped by the normalization (sectioned or widefield) and
		/// clipped to [0, ClipValue], into the integer output. For a sectioned order, pixels where a
		/// phase image lies within SaturationThreshold of the input's maximum (ClipValue, the
		/// valid bits' maximum) get the sectioned replacement grey value.
		/// </summary>
		private void ClipScale(Image2dData[] inputDataArray, Image2dData sourceData, Image2dData outputData, int order, bool useTPL)
		{
			double factor = order == 0 ? this.normalizeInfo.WidefieldFactor : this.normalizeInfo.SectionedFactor;
			double offset = order == 0 ? this.normalizeInfo.WidefieldOffset : this.normalizeInfo.SectionedOffset;
			double clip = this.normalizeInfo.ClipValue > 0 ? this.normalizeInfo.ClipValue : outputData.PixelType.GetMaxValue();
			// The input saturates at its valid bits' maximum (ClipValue), not at its pixel type's.
			double saturated = (this.normalizeInfo.ClipValue > 0 ? this.normalizeInfo.ClipValue : inputDataArray[0].PixelType.GetMaxValue()) - this.normalizeInfo.SaturationThreshold;
			double replacement = Math.Min(this.normalizeInfo.SectionedReplacementGreyValue, clip);
			ForRows(outputData.Height, useTPL, y =>
			{
				for (int x = 0; x < outputData.Width; x++)
				{
					double value = (ReadValue(sourceData, x, y) + offset) * factor;
					if (order > 0)
					{
						foreach (Image2dData input in inputDataArray)
						{
							if (ReadValue(input, x, y) >= saturated)
							{
								value = replacement;
								break;
							}
						}
					}

					WriteValue(outputData, x, y, Math.Min(Math.Max(value, 0d), clip));
				}
			});
		}

		/// <summary>
		/// The coefficient images c (Gray32Float, one per column of R) of the phase images.
		/// </summary>
		private Image2d[] Separate(Image2dData[] inputDataArray, Image2dData[] weightsDataArray, bool parallel)
		{
			Matrix projection = GetProjection();
			int width = inputDataArray[0].Width;
			int height = inputDataArray[0].Height;
			int count = projection.Height;
			var orders = new Image2d[count];
			for (int j = 0; j < count; j++)
			{
				orders[j] = new Image2d(width, height, PixelType.Gray32Float);
			}

			using (new ImageDataLock(orders))
			{
				Image2dData[] ordersData = Array.ConvertAll(orders, image => image.Data);
				ForRows(height, parallel, y =>
				{
					var values = new double[inputDataArray.Length];
					for (int x = 0; x < width; x++)
					{
						for (int i = 0; i < inputDataArray.Length; i++)
						{
							double weight = CorrectionWeights[i];
							if (weightsDataArray != null && i < weightsDataArray.Length)
							{
								weight *= ReadValue(weightsDataArray[i], x, y);
							}

							values[i] = weight * ReadValue(inputDataArray[i], x, y);
						}

						double[] c = Solve(projection, values);
						for (int j = 0; j < count; j++)
						{
							WriteValue(ordersData[j], x, y, c[j]);
						}
					}
				});
			}

			return orders;
		}

		/// <summary>
		/// (R^T R)^-1 R^T: maps the phase values to the coefficients.
		/// </summary>
		private Matrix GetProjection()
		{
			Matrix r = ReconstructionMatrix;
			Matrix rt = r.Clone();
			rt.Transpose();
			return SeparationMatrix * rt;
		}

		private static double[] Solve(Matrix projection, double[] values)
		{
			var c = new double[projection.Height];
			for (int j = 0; j < c.Length; j++)
			{
				double sum = 0;
				for (int i = 0; i < values.Length; i++)
				{
					sum += projection[j, i] * values[i];
				}

				c[j] = sum;
			}

			return c;
		}

		private double OrderValue(Image2d[] orders, int order, bool linear, int x, int y)
		{
			var c = new double[orders.Length];
			int first = order == 0 ? 0 : 2 * order - 1;
			c[0] = ReadValue(orders[0].Data, x, y);
			if (order > 0)
			{
				c[first] = ReadValue(orders[first].Data, x, y);
				c[first + 1] = ReadValue(orders[first + 1].Data, x, y);
			}

			return OrderValue(c, order, linear, x);
		}

		private double OrderValue(double[] c, int order, bool linear, int x)
		{
			if (order == 0)
			{
				return c[0];
			}

			int n = 2 * order - 1;
			double cosine = c[2 * order - 1];
			double sine = c[2 * order];
			if (linear)
			{
				double phase = n * (this.omega * x + this.ny);
				return (cosine * Math.Cos(phase) + sine * Math.Sin(phase)) / n;
			}

			return Math.Sqrt(cosine * cosine + sine * sine) / n;
		}

		private void CheckOrder(int order, bool linear)
		{
			if (order > OrderCount - 1)
			{
				throw new ArgumentException("Insufficient number of orders to be extracted.");
			}

			if (linear && (double.IsNaN(this.omega) || double.IsNaN(this.ny)))
			{
				throw new ArgumentException("Linear reconstruction requires grating period and start phase.");
			}
		}

		private static void ForRows(int height, bool parallel, Action<int> row)
		{
			if (parallel)
			{
				Parallel.For(0, height, row);
			}
			else
			{
				for (int y = 0; y < height; y++)
				{
					row(y);
				}
			}
		}

		private static void DisposeAll(Image2d[] images)
		{
			foreach (Image2d image in images)
			{
				image.Dispose();
			}
		}

		private static unsafe double ReadValue(Image2dData data, int x, int y)
		{
			byte* line = ((byte**)data.dataLines)[y];
			switch (data.PixelType)
			{
				case PixelType.Gray8:
					return line[x];
				case PixelType.Gray16:
					return ((ushort*)line)[x];
				case PixelType.Gray32Float:
					return ((float*)line)[x];
				case PixelType.Gray64Float:
					return ((double*)line)[x];
				default:
					throw new NotSupportedException(data.PixelType.ToString());
			}
		}

		private static unsafe void WriteValue(Image2dData data, int x, int y, double value)
		{
			byte* line = ((byte**)data.dataLines)[y];
			switch (data.PixelType)
			{
				case PixelType.Gray8:
					line[x] = (byte)Math.Min(Math.Max(Math.Round(value), 0d), 255d);
					break;
				case PixelType.Gray16:
					((ushort*)line)[x] = (ushort)Math.Min(Math.Max(Math.Round(value), 0d), 65535d);
					break;
				case PixelType.Gray32Float:
					((float*)line)[x] = (float)value;
					break;
				case PixelType.Gray64Float:
					((double*)line)[x] = value;
					break;
				default:
					throw new NotSupportedException(data.PixelType.ToString());
			}
		}
	}
}

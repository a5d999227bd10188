// Added (absent from the first commit): the computing half of RemoveNoise2d.
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
	public partial class RemoveNoise2d
	{
		/// <summary>
		/// Conditional 3x3 median filter (median by forgetful selection, edges reflected): a pixel component is
		/// replaced by the median of its 3x3 neighbourhood when it differs from that median by more than
		/// Threshold times the neighbours' mean absolute deviation from it (at least 1); Threshold 0 is a plain median filter.
		/// </summary>
		private unsafe void ExecuteOnData(Image2d image)
		{
			PixelType pixelType = image.PixelType;
			if (!this.SupportsInputPixelType(pixelType))
			{
				throw new NotSupportedException("RemoveNoise2d: pixel type " + pixelType + " is not supported.");
			}

			int width = image.Width, height = image.Height;
			int components = PixelHelper.GetComponentCount(pixelType);
			bool wide = pixelType == PixelType.Gray16 || pixelType == PixelType.Bgr48;
			int rowLength = width * components;
			int[] source = new int[rowLength * height];
			byte** lines = (byte**)image.GetDataLines();
			for (int y = 0; y < height; y++)
			{
				for (int i = 0; i < rowLength; i++)
				{
					source[y * rowLength + i] = wide ? ((ushort*)lines[y])[i] : lines[y][i];
				}
			}

			int[] w = new int[9];
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					for (int c = 0; c < components; c++)
					{
						int k = 0;
						for (int dy = -1; dy <= 1; dy++)
						{
							int sy = Reflect(y + dy, height);
							for (int dx = -1; dx <= 1; dx++)
							{
								w[k++] = source[sy * rowLength + Reflect(x + dx, width) * components + c];
							}
						}

						int pixel = w[4];
						int median = Median9(w);
						double deviation = 0;
						for (int dy = -1; dy <= 1; dy++)
						{
							int sy = Reflect(y + dy, height);
							for (int dx = -1; dx <= 1; dx++)
							{
								if (dx != 0 || dy != 0)
								{
									deviation += Math.Abs(source[sy * rowLength + Reflect(x + dx, width) * components + c] - median);
								}
							}
						}

						deviation = Math.Max(1.0, deviation / 8.0);
						if (Math.Abs(pixel - median) > this.threshold * deviation)
						{
							if (wide)
							{
								((ushort*)lines[y])[x * components + c] = (ushort)median;
							}
							else
							{
								lines[y][x * components + c] = (byte)median;
							}
						}
					}
				}
			}
		}

		private static int Reflect(int index, int size)
		{
			if (size == 1)
			{
				return 0;
			}

			if (index < 0)
			{
				return -index;
			}

			return index >= size ? 2 * size - 2 - index : index;
		}

		/// <summary>
		/// The median of nine values by forgetful selection (the values are reordered).
		/// </summary>
		private static int Median9(int[] v)
		{
			int r0 = v[0], r1 = v[1], r2 = v[2], r3 = v[3], r4 = v[4], r5 = v[5], r6 = v[6], r7 = v[7], r8 = v[8];
			MNMX6(ref r0, ref r1, ref r2, ref r3, ref r4, ref r5);
			MNMX5(ref r1, ref r2, ref r3, ref r4, ref r6);
			MNMX4(ref r2, ref r3, ref r4, ref r7);
			MNMX3(ref r3, ref r4, ref r8);
			return r4;
		}
	}
}

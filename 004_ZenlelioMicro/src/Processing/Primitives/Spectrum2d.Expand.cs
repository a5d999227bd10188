/*
 * The conjugate expansion halves of Spectrum2d (computing halves, standard definitions): the
 * transform of a real image holds only columns 0 .. N/2 (X(k, l) = conj X(-k, -l)). ConjugateExpandX
 * converts each half-width row into a full-width row, column i feeding its mirror N - i through the
 * Spectrum overloads. Those overloads mirror within one row; the mirror of (k, l) lies in row -l, so
 * ConjugateExpandY takes the mirrored columns of row y from row (H - y) mod H. GetZeroFrequency reads
 * the zero-frequency pixel that scales the logarithmic tables.
 */
using System;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
	public partial class Spectrum2d
	{
		/// <summary>
		/// Full output width written by the last ConjugateExpandX of this call, 0 if none.
		/// </summary>
		private int expandedWidth;

		/// <summary>
		/// Reads the zero-frequency pixel (the transform origin, the first pixel of the plane).
		/// </summary>
		/// <param name="imageAccessor">The 2d plane of the transform.</param>
		/// <returns>The pixel (e.g. Gray64ComplexFloatPixel), or "-" if it cannot be read.</returns>
		public object GetZeroFrequency(ImageAccessor imageAccessor)
		{
			return imageAccessor.ReadPixel(imageAccessor.Bounds);
		}

		/// <summary>
		/// Magnitude of <see cref="ZeroFrequency"/>; for colour the largest channel; 0 if unknown.
		/// </summary>
		private float GetZeroFrequencyMagnitude()
		{
			if (this.ZeroFrequency is Gray64ComplexFloatPixel)
			{
				return (float)Math.Sqrt(((Gray64ComplexFloatPixel)this.ZeroFrequency).Norm());
			}
			if (this.ZeroFrequency is Bgr192ComplexFloatPixel)
			{
				Bgr96FloatPixel norm = ((Bgr192ComplexFloatPixel)this.ZeroFrequency).Norm();
				return (float)Math.Sqrt(Math.Max(norm.Blue, Math.Max(norm.Green, norm.Red)));
			}
			if (this.ZeroFrequency is Gray32FloatPixel)
			{
				return Math.Abs(((Gray32FloatPixel)this.ZeroFrequency).Value);
			}
			return 0f;
		}

		/// <summary>
		/// Converts half-width complex rows (xi columns) into full-width rows (xo columns) of the
		/// output pixel type; without X processing each pixel is converted in place of its index.
		/// </summary>
		private unsafe void ConjugateExpandX(byte** input, byte** output, PixelType inputPixelType, PixelType outputPixelType, int xi, int xo, int height)
		{
			bool expand = (this.ProcessingDimension & ProcessingDimensions.X) == ProcessingDimensions.X;
			this.expandedWidth = expand ? xo : 0;
			float zeroFrequency = this.GetZeroFrequencyMagnitude();
			bool color = inputPixelType == PixelType.Bgr192ComplexFloat;

			if (PixelHelper.IsComplex(outputPixelType))
			{
				// Complex kept: the mirror column gets the conjugate.
				int pairs = color ? 3 : 1;
				for (int y = 0; y < height; y++)
				{
					float* pInp = (float*)input[y];
					float* pOut = (float*)output[y];
					for (int i = 0; i < xi && i < xo; i++)
					{
						for (int c = 0; c < pairs; c++)
						{
							float re = pInp[(i * pairs + c) * 2];
							float im = pInp[(i * pairs + c) * 2 + 1];
							if (expand && i > 0 && xo - i >= xi)
							{
								pOut[((xo - i) * pairs + c) * 2] = re;
								pOut[((xo - i) * pairs + c) * 2 + 1] = -im;
							}
							pOut[(i * pairs + c) * 2] = re;
							pOut[(i * pairs + c) * 2 + 1] = im;
						}
					}
				}
				return;
			}

			switch (outputPixelType)
			{
				case PixelType.Gray8:
					{
						float[] table = this.GetSuccApprxTable(255, zeroFrequency);
						for (int y = 0; y < height; y++)
						{
							this.Spectrum((Gray64ComplexFloatPixel*)input[y], output[y], xi, xo, table, expand, this.Mode);
						}
					}
					break;

				case PixelType.Gray16:
					{
						float[] table = this.GetSuccApprxTable(65535, zeroFrequency);
						for (int y = 0; y < height; y++)
						{
							this.Spectrum((Gray64ComplexFloatPixel*)input[y], (ushort*)output[y], xi, xo, table, expand, this.Mode);
						}
					}
					break;

				case PixelType.Gray32Float:
					for (int y = 0; y < height; y++)
					{
						this.Spectrum((Gray64ComplexFloatPixel*)input[y], (float*)output[y], xi, xo, expand, this.Mode);
					}
					break;

				case PixelType.Bgr24:
					{
						float[] table = this.GetSuccApprxTable(255, zeroFrequency);
						for (int y = 0; y < height; y++)
						{
							this.Spectrum((Bgr192ComplexFloatPixel*)input[y], (Bgr24Pixel*)output[y], xi, xo, table, expand, this.Mode);
						}
					}
					break;

				case PixelType.Bgr48:
					{
						float[] table = this.GetSuccApprxTable(65535, zeroFrequency);
						for (int y = 0; y < height; y++)
						{
							this.Spectrum((Bgr192ComplexFloatPixel*)input[y], (Bgr48Pixel*)output[y], xi, xo, table, expand, this.Mode);
						}
					}
					break;

				case PixelType.Bgr96Float:
					for (int y = 0; y < height; y++)
					{
						this.Spectrum((Bgr192ComplexFloatPixel*)input[y], (Bgr96FloatPixel*)output[y], xi, xo, expand, this.Mode);
					}
					break;

				default:
					throw new NotSupportedException("Spectrum output pixel type " + outputPixelType + " is not supported.");
			}
		}

		/// <summary>
		/// Takes the conjugate-mirrored columns of row y from row (height - y) mod height; the other
		/// columns are copied. Works in place (input and output the same rows) too.
		/// </summary>
		private unsafe void ConjugateExpandY(byte** input, byte** output, int bytesPerPixel, int height)
		{
			// Width of these rows, the full width and the column offset of the rows in it: from the
			// X expansion of this call, or else from the tile context (columns already block-shifted
			// in X by the preceding X pass).
			int width, fullWidth, x0 = 0, shiftX = 0;
			if (this.expandedWidth > 0)
			{
				width = fullWidth = this.expandedWidth;
			}
			else if (this.TileContext != null)
			{
				Int32Rect rect = this.TileContext.OutputRect;
				Int32Rect bounding = this.TileContext.OutputBoundingRect;
				width = rect.Width;
				fullWidth = bounding.Width > 0 ? bounding.Width : rect.Width;
				x0 = bounding.Width > 0 ? rect.X - bounding.X : 0;
				shiftX = fullWidth / 2;
			}
			else
			{
				throw new InvalidOperationException("Spectrum2d: the row width is unknown (no TileContext).");
			}
			this.expandedWidth = 0;

			bool flip = (this.ProcessingDimension & ProcessingDimensions.XY) == ProcessingDimensions.XY;
			int rowBytes = width * bytesPerPixel;
			byte[][] rows = new byte[height][];
			for (int y = 0; y < height; y++)
			{
				rows[y] = new byte[rowBytes];
				fixed (byte* temp = rows[y])
				{
					Buffer.MemoryCopy(input[y], temp, rowBytes, rowBytes);
				}
			}

			for (int y = 0; y < height; y++)
			{
				int mirrorY = (height - y) % height;
				for (int x = 0; x < width; x++)
				{
					// Column index before any X block shift.
					int column = (x0 + x - shiftX + fullWidth) % fullWidth;
					bool mirrored = flip && column >= (fullWidth / 2) + 1;
					byte[] source = rows[mirrored ? mirrorY : y];
					fixed (byte* src = &source[x * bytesPerPixel])
					{
						Buffer.MemoryCopy(src, output[y] + (x * bytesPerPixel), bytesPerPixel, bytesPerPixel);
					}
				}
			}
		}
	}
}

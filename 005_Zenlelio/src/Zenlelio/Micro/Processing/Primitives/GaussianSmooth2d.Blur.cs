/*
 * Smooths an image in place along one direction at a time, for gray or three-component interleaved
 * pixels stored as 8-bit or 16-bit samples. Four small wrappers fix the component count and sample
 * width and hand over to one shared routine. That routine copies each line of one component into a
 * double buffer, convolves the buffer and writes the rounded result back into the image, so
 * smoothing in 2D takes one horizontal and one vertical pass.
 */
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
	public partial class GaussianSmooth2d
	{
		// Separable Gaussian smoothing: each line is convolved with the normalised 1D kernel
		// gaussianFilter / gaussianFilterSum (2·radius + 1 taps); pixels beyond the edge repeat the edge pixel.
		private void CalculateBlur1D_P1(Image2d blur, FilterDirection direction)
		{
			CalculateBlur1D(blur, direction, 1, false);
		}

		private void CalculateBlur1D_P2(Image2d blur, FilterDirection direction)
		{
			CalculateBlur1D(blur, direction, 1, true);
		}

		private void CalculateBlur1D_P3(Image2d blur, FilterDirection direction)
		{
			CalculateBlur1D(blur, direction, 3, false);
		}

		private void CalculateBlur1D_P6(Image2d blur, FilterDirection direction)
		{
			CalculateBlur1D(blur, direction, 3, true);
		}

		/// <summary>
		/// Tap k reads index j = i + k − radius, clamped to the line; with radius 2 at i = 0 the
		/// five taps read line[0], line[0], line[0], line[1], line[2].
		/// </summary>
		private unsafe void CalculateBlur1D(Image2d blur, FilterDirection direction, int components, bool isWord)
		{
			int width = blur.Width;
			int height = blur.Height;
			int stride = blur.Stride;
			byte* data = (byte*)blur.GetDataBufferAtOffset();
			bool horizontal = direction == FilterDirection.directionHorizontal;
			int lines = horizontal ? height : width;
			int length = horizontal ? width : height;
			if (lines <= 0 || length <= 0)
			{
				return;
			}

			int bytesPerSample = isWord ? 2 : 1;
			// The line is copied out before any output is written, because writing in place would
			// otherwise feed already smoothed values into the taps of later samples.
			double[] line = new double[length];
			for (int l = 0; l < lines; l++)
			{
				for (int c = 0; c < components; c++)
				{
					for (int i = 0; i < length; i++)
					{
						// A horizontal line runs along row l with sample i as the column; a
						// vertical line runs down column l, so each step of i moves one stride.
						byte* p = horizontal
							? data + (long)l * stride + ((long)i * components + c) * bytesPerSample
							: data + (long)i * stride + ((long)l * components + c) * bytesPerSample;
						line[i] = isWord ? *(ushort*)p : *p;
					}

					for (int i = 0; i < length; i++)
					{
						double sum = 0.0;
						for (int k = 0; k < gaussianFilterSize; k++)
						{
							int j = i + k - radius;
							if (j < 0)
							{
								j = 0;
							}
							else if (j >= length)
							{
								j = length - 1;
							}

							sum += gaussianFilter[k] * line[j];
						}

						// Adding 0.5 before the truncating cast rounds to nearest, e.g. 127.6 +
						// 0.5 = 128.1 becomes 128; results above 255 or 65535 are clamped to that
						// maximum.
						double value = sum / gaussianFilterSum + 0.5;
						byte* p = horizontal
							? data + (long)l * stride + ((long)i * components + c) * bytesPerSample
							: data + (long)i * stride + ((long)l * components + c) * bytesPerSample;
						if (isWord)
						{
							*(ushort*)p = (ushort)(value > 65535.0 ? 65535.0 : value);
						}
						else
						{
							*p = (byte)(value > 255.0 ? 255.0 : value);
						}
					}
				}
			}
		}
	}
}

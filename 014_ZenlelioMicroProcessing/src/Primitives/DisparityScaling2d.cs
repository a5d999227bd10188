/*
 * Resizes a coordinate image by separate x and y factors. Execute sizes the single output from the
 * rounded scaled input dimensions, locks both images, and passes their data with the factors as
 * floats to ExecuteOnData. ExtendLUT builds lookup tables whose border entries mirror the edge
 * indices.
 */
using CyriTix;
using CyriTix.Primitives;
using System.Windows;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Processing.Numerics;

namespace Zenlelio.Micro.Processing.Primitives
{
	/// <summary>
	/// Scales a coordinate image by the given factors in x and y.
	/// </summary>
	public partial class DisparityScaling2d : ImageProcessingPrimitive2d
	{
		public double ScaleX { get; set; }
		public double ScaleY { get; set; }

		public override bool SupportsInputPixelType(PixelType pixelType)
		{
			 return pixelType == PixelType.Gray64ComplexFloat;
		}

		public override void Execute()
		{
			// sanity checks
			if (InputArray == null || InputArray.Length < 1)
			{
				throw ProcessingExceptionHelper.MissingInput(typeof(DisparityScaling2d).Name);
			}

			if (OutputArray == null || OutputArray.Length < 1)
			{
				throw ProcessingExceptionHelper.MissingOutput(typeof(DisparityScaling2d).Name);
			}

			// Sizes are rounded to the nearest pixel: width 101 at scale 0.5 gives (int)(50.5 +
			// 0.5) = 51.
			OutputArray[0].Initialize((int) (InputArray[0].Width  * ScaleX + 0.5), (int) (InputArray[0].Height * ScaleY + 0.5), PixelType.Gray64ComplexFloat);

			// Both images stay locked only while the raw data is processed, and the lock is
			// released even if an exception occurs.
			using (new ImageDataLock(InputArray[0], OutputArray[0]))
			{
				ExecuteOnData(InputArray[0].Data, OutputArray[0].Data, (float)ScaleX, (float)ScaleY);
			}
		}

		/// <summary>
		/// Resamples the coordinate image (x and y displacement per pixel, as the real and
		/// imaginary part; a Gray32Float image holds the x displacement only) to the output's size: output pixel (X, Y) takes the bilinear value at
		/// input position ((X + 0.5) / scaleX - 0.5, (Y + 0.5) / scaleY - 0.5), the edge pixels
		/// mirrored outside (ExtendLUT), and its x and y displacements are multiplied by scaleX and
		/// scaleY, so that they count the output's pixels.
		/// </summary>
		public static unsafe void ExecuteOnData(Image2dData inputData, Image2dData outputData, float scaleX, float scaleY)
		{
			int sizeX = inputData.Width;
			int sizeY = inputData.Height;
			int[][] lut = ExtendLUT(sizeX, sizeY, 2, 2);
			int components = inputData.PixelType == PixelType.Gray64ComplexFloat ? 2 : 1;
			byte* input = (byte*)inputData.GetDataBuffer();
			byte* output = (byte*)outputData.GetDataBuffer();

			for (int y = 0; y < outputData.Height; y++)
			{
				float sy = (y + 0.5f) / scaleY - 0.5f;
				int y0 = (int)System.Math.Floor(sy);
				float fy = sy - y0;
				int row0 = lut[1][System.Math.Min(System.Math.Max(y0, -1), sizeY) + 1];
				int row1 = lut[1][System.Math.Min(System.Math.Max(y0 + 1, -1), sizeY) + 1];
				float* line0 = (float*)(input + (long)row0 * inputData.Stride);
				float* line1 = (float*)(input + (long)row1 * inputData.Stride);
				float* target = (float*)(output + (long)y * outputData.Stride);
				for (int x = 0; x < outputData.Width; x++)
				{
					float sx = (x + 0.5f) / scaleX - 0.5f;
					int x0 = (int)System.Math.Floor(sx);
					float fx = sx - x0;
					int col0 = lut[0][System.Math.Min(System.Math.Max(x0, -1), sizeX) + 1];
					int col1 = lut[0][System.Math.Min(System.Math.Max(x0 + 1, -1), sizeX) + 1];
					for (int c = 0; c < components; c++)
					{
						float top = line0[components * col0 + c] + fx * (line0[components * col1 + c] - line0[components * col0 + c]);
						float bottom = line1[components * col0 + c] + fx * (line1[components * col1 + c] - line1[components * col0 + c]);
						target[components * x + c] = (top + fy * (bottom - top)) * (c == 0 ? scaleX : scaleY);
					}
				}
			}
		}

		/// <summary>
		/// Worked case: sizeX 4 and borderX 4 produce [1,0,0,1,2,3,3,2], so the edge pixel repeats
		/// once at each side. The mirror stays in range only while half the border is no larger
		/// than the size.
		/// </summary>
		private static unsafe int[][] ExtendLUT(int sizeX, int sizeY, int borderX, int borderY)
		{
			int[][] lut = new int[][]{ new int[sizeX + borderX], new int[sizeY + borderY] };

			int borderXHalf = (borderX >> 1),
			    borderYHalf = (borderY >> 1);

			fixed (int* lutX = &lut[0][borderXHalf], lutY = &lut[1][borderYHalf])
			{
				for (int i=0; i<sizeX; ++i)
				{
					lutX[i] = i;
				}

				for (int i = 0; i < sizeY; ++i)
				{
					lutY[i] = i;
				}

				for (int i = 0; i < borderXHalf; ++i)
				{
					lutX[-(i + 1)] = lutX[i];
					lutX[sizeX + i] = lutX[sizeX - (i + 1)];
				}

				for (int i = 0; i < borderYHalf; ++i)
				{
					lutY[-(i + 1)] = lutY[i];
					lutY[sizeY + i] = lutY[sizeY - (i + 1)];
				}
			}
			return lut;
		}
	}
}

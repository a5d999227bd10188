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

/*
 * Sums gray image rows into a float profile with one entry per row, either along the image rows
 * or, for a nonzero angle, along the rows of the image rotated about its centre. ExecuteOnData
 * chooses the path; the rotated path maps each output pixel back into the source and samples it
 * bilinearly. With TPL, rows are split into contiguous strata that run in parallel, and each
 * profile entry is written by one stratum only. The instance Execute locks Input and stores the
 * result in ProjectionArray.
 */
using System;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Numerics;
using System.Threading.Tasks;

namespace Zenlelio.Micro.Processing.Primitives
{
	/// <summary>
	/// The Projection2d is an ImageProcessingPrimitive that takes a gray image and creates a Float projection 
	/// at the specified angle.
	/// </summary>
	public partial class Projection2d : ImageProcessingPrimitive2d1In1Out
	{
		public Projection2d()
		{
			UseTPL = true;
		}

		/// <summary>
		/// Gets or sets the angle of the Projection2d in degrees.
		/// </summary>
		public double Angle
		{
			get;
			set;
		}

		/// <summary>
		/// Stays null until Execute() runs.
		/// </summary>
		private float[] projectionArray;
		/// <summary>
		/// Gets the array containing the computed projection profile.
		/// </summary>
		public float[] ProjectionArray
		{
			get { return projectionArray; }
		}

		/// <summary>
		/// Whether the projection is computed with Thread Paralelization Library.
		/// </summary>
		public bool UseTPL { get; set; }

		/// <summary>
		/// Executes the Projection of an Image2d[], the entry point of the Projection2d, ExecuteOnData().
		/// </summary>
		/// <param name="useTpl">Whether to use TPL while poijecting images.</param>
		public static float[][] Execute(Image2d[] image, double angle, bool useTpl = true)
		{
			float[][] result = new float[image.Length][];
			// One lock covers all images while each is projected in turn; each profile is as long
			// as its image's height.
			using (var imageLock = new ImageDataLock(image))
			{
				for (int i = 0; i < image.Length; i++)
				{
					result[i] = ExecuteOnData(image[i].Data, angle, useTpl);
				}
			}
			return result;
		}

		/// <summary>
		/// Executes the Projection2d on an Image2dData[] - the entry point for Projections.
		/// </summary>
		/// <param name="useTpl">Whether to use TPL while poijecting images.</param>
		public static float[] ExecuteOnData(Image2dData imageData, double angle, bool useTpl = true)
		{
			// NaN is handled like 0, giving plain row sums without resampling.
			if (double.IsNaN(angle) || angle == 0)
			{
				return useTpl ? ExecuteOnDataParallel(imageData) : Projection(imageData);
			}
			else
			{
				if (!useTpl)
				{
					return Projection(imageData, angle);
				}
				else
				{
					return ExecuteOnDataParallel(imageData, angle);
				}
			}
		}

		/// <summary>
		/// Returns true for the supported gray pixel types.
		/// </summary>
		public override bool SupportsInputPixelType(PixelType pixelType)
		{
			return (pixelType == PixelType.Gray8 || pixelType == PixelType.Gray16 || pixelType == PixelType.Gray32Float);
		}

		/// <summary>
		/// Execute the Projection2d with the current Angle.
		/// </summary>
		public override void Execute()
		{
			using (ImageDataLock imageLock = new ImageDataLock(Input))
			{
				projectionArray = ExecuteOnData(Input.Data, Angle, UseTPL);
			}
		}

		/// <summary>
		/// Returns a border of one pixel.
		/// </summary>
		public override Image2dBorder GetBorder2d()
		{
			return new Image2dBorder(1);
		}

		/// <summary>
		/// Single-threaded Projection(Data): each entry is the sum of its row, read as its pixel
		/// type like the parallel path.
		/// </summary>
		private static unsafe float[] Projection(Image2dData imageData)
		{
			var arr = new float[imageData.height];
			byte** ppInp = (byte**)imageData.dataLines;
			for (int j = 0; j < imageData.height; j++)
			{
				float sum = 0;
				for (int i = 0; i < imageData.width; i++)
				{
					sum += ReadPixel(ppInp[j], i, imageData.PixelType);
				}

				arr[j] = sum;
			}

			return arr;
		}

		/// <summary>
		/// Single-threaded Projection(Data, angle): the parallel path run as one stratum, so both
		/// give the same profile.
		/// </summary>
		private static unsafe float[] Projection(Image2dData imageData, double angle)
		{
			var arr = new float[imageData.height];
			fixed (float* pArr = arr)
			{
				ParallelProjection(imageData, pArr, angle, 1);
			}

			return arr;
		}

		/// <summary>
		/// Maps output pixel (i, j) back into the source with the rotation (r00 r01; r10 r11) and
		/// the offset (xz, yz), wraps the position periodically into [-0.5, iXf) x [-0.5, iYf),
		/// and returns the corner pixel (xm, ym), its neighbour (xp, yp) = (xm + 1, ym + 1) and
		/// the bilinear fractions xd, yd.
		/// </summary>
		private static void Inverse2dPeriodicLinear(ref float r00, ref float r01, ref float r10, ref float r11,
			float xz, float yz, float iXf, float iYf,
			int i, int j, out int xp, out int yp, out int xm, out int ym, out float xd, out float yd)
		{
			float x = r00 * i + r01 * j + xz;
			float y = r10 * i + r11 * j + yz;
			float width = iXf + 0.5f;
			float height = iYf + 0.5f;
			if (width > 0)
			{
				while (x >= iXf) x -= width;
				while (x < -0.5f) x += width;
			}

			if (height > 0)
			{
				while (y >= iYf) y -= height;
				while (y < -0.5f) y += height;
			}

			xm = (int)Math.Floor(x);
			ym = (int)Math.Floor(y);
			xd = x - xm;
			yd = y - ym;
			xp = xm + 1;
			yp = ym + 1;
		}

		/// <summary>
		/// The TPL-based ExecuteOnData() implementation for Projection(Data, angle).
		/// </summary>
		private static unsafe float[] ExecuteOnDataParallel(Image2dData imageData, double angle)
		{
			var arr = new float[imageData.height];

			// The array stays pinned while Parallel.For runs, and Parallel.For returns only after
			// every stratum is done.
			fixed (float* pArr = arr)
			{
				ParallelProjection(imageData, pArr, angle);
			}

			return arr;
		}

		/// <summary>
		/// The TPL-based ExecuteOnData() implementation for Projection(Data).
		/// </summary>
		private static unsafe float[] ExecuteOnDataParallel(Image2dData imageData)
		{
			var arr = new float[imageData.height];

			fixed (float* pArr = arr)
			{
				ParallelProjection(imageData, pArr);
			}

			return arr;
		}

		/// <summary>
		/// TPL-based CPU function for Projection(Data).
		/// </summary>
		private static unsafe void ParallelProjection(Image2dData imageData, float* pProj)
		{
			int xSize = imageData.width;
			int ySize = imageData.height;

			// Example: 100 rows on 4 processors gives 8 strata of 12 rows, and the last stratum
			// takes rows 84 to 99. With fewer rows than strata, stratumSize is 0 and the last
			// stratum does all rows.
			int threadCount = Environment.ProcessorCount * 2;
			int stratumSize = ySize / threadCount;
			byte** ppInp = (byte**)imageData.dataLines;
			PixelType pixelType = imageData.PixelType;

			Parallel.For(0, threadCount, (iStr, loopState) =>
			{
				int j = stratumSize * iStr;
				int endJ = iStr == threadCount - 1 ? ySize : stratumSize * (iStr + 1);

				while(j < endJ)
				{
					// Rows are read as their pixel type and added into that row's entry, which
					// starts at zero from the allocation.
					for (int i = 0; i < xSize; i++)
						pProj[j] += ReadPixel(ppInp[j], i, pixelType);
					
					j += 1;
				}
			});
		}

		/// <summary>
		/// TPL-based CPU function for Projection(Data, angle).
		/// </summary>
		private static unsafe void ParallelProjection(Image2dData imageData, float* pProj, double angle, int threadCount = 0)
		{
			int xSize = imageData.width;
			int ySize = imageData.height;

			if (threadCount <= 0)
			{
				threadCount = Environment.ProcessorCount * 2;
			}
			int stratumSize = ySize / threadCount;

			Matrix m = new Matrix(3, 4, true);
			// Converts degrees to radians; the upper 2x2 block becomes a rotation with the sine
			// negated in m[0,1].
			double th = angle / 180 * Math.PI;
			m[0, 0] = m[1, 1] = Math.Cos(th);
			m[0, 1] = -(m[1, 0] = Math.Sin(th));
			{
				double[,] center = new double[2, 1];
				// For an even width the centre lies between pixels: a width of 512 gives 255.5.
				center[0, 0] = (xSize - 1) / 2.0;
				center[1, 0] = (ySize - 1) / 2.0;

				m = m.GetOriginTransform(center, center);

				{
					double[,] accumRotMat = new double[2, 2]
				{
								{m[0, 0], m[0, 1] },
								{m[1, 0], m[1, 1] }
				};

					Matrix accumRotMatInv = new Matrix(accumRotMat);
					accumRotMatInv.Inverse();

					float iXf = xSize - 0.5f;
					float iYf = ySize - 0.5f;

					float r00 = (float)m[0, 0];
					float r10 = (float)m[1, 0];
					float r01 = (float)m[0, 1];
					float r11 = (float)m[1, 1];
					float xz = (float)m[0, 3];
					float yz = (float)m[1, 3];

					byte** ppInp = (byte**)imageData.dataLines;
					PixelType pixelType = imageData.PixelType;
					Parallel.For(0, threadCount, (int iStr, ParallelLoopState loopState) =>
					{
						int j = stratumSize * iStr;
						int endJ = iStr == threadCount - 1 ? ySize : j + stratumSize;

						while(j < endJ)
						{
							ushort* pInp = (ushort*)ppInp[j];

							int i = 0;
							while(i < xSize)
							{
								int xm, ym, xp, yp;
								float xd, yd;
								// For output pixel (i, j) this gives integer source positions (xm,
								// ym) and (xp, yp), plus fractions xd and yd that act as bilinear
								// weights.
								Inverse2dPeriodicLinear(ref r00, ref r01, ref r10, ref r11, 
									xz, yz, iXf, iYf,
									i, j, out xp, out yp, out xm, out ym, out xd, out yd);

								// Output pixels whose first corner lies outside the image add
								// nothing.
								if(xm >= 0 && xm < xSize & ym >= 0 && ym < ySize)
								{
									if(xp >= 0 && xp < xSize & yp >= 0 && yp < ySize)
									{
										float Imm = ReadPixel(ppInp[ym], xm, pixelType);
										float Ipm = ReadPixel(ppInp[ym], xp, pixelType);
										float Imp = ReadPixel(ppInp[yp], xm, pixelType);
										float Ipp = ReadPixel(ppInp[yp], xp, pixelType);

										ushort* pInpp = (ushort*)ppInp[j] + i;
										// Bilinear blend: with xd = yd = 0.5 and corners Imm 0,
										// Ipm 2, Imp 4, Ipp 6, the term is 0 + 0.5*2 + 0.5*4 = 3,
										// the mean of the four corners.
										pProj[j] += Imm + xd * (Ipm - Imm + yd * (Imm - Imp - Ipm + Ipp)) + yd * (Imp - Imm);
									}
									else
									{
										// If the second corner is out of range, only row ym is
										// used, and the value is interpolated along x alone.
										float Imm = ReadPixel(ppInp[ym], xm, pixelType);
										float Ipm = ReadPixel(ppInp[ym], xp, pixelType);

										ushort* pInpp = (ushort*)ppInp[j] + i;
										pProj[j] += Imm + xd * (Ipm - Imm);
									}
								}

								i += 1;
							}

							j += 1;
						}
					});
				}
			}
		}

		/// <summary>
		/// Reads pixel x of a row as its gray pixel type: 8-bit, 16-bit or 32-bit float.
		/// </summary>
		private static unsafe float ReadPixel(byte* line, int x, PixelType pixelType)
		{
			switch (pixelType)
			{
				case PixelType.Gray8:
					return line[x];
				case PixelType.Gray32Float:
					return ((float*)line)[x];
				default:
					return ((ushort*)line)[x];
			}
		}
	}
}

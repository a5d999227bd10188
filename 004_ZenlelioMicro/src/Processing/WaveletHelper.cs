/*
 * Sizes, filters and pixel kinds for a wavelet split or rebuild are chosen here. The split image
 * is then sliced into sub-band views, and rows are filtered one at a time. GetBounds2d and
 * GetBounds3d call NextMinPowerOfTwo, which returns a padded extent and can lower the shared ref
 * level count when an extent runs out, so later calls in the same method see the reduced count.
 * Wavelet values from Db4 upward select dual-tree behaviour throughout: an AntoniniFilter at level
 * 0 and complex float output on decomposition. The row routines share one signature, with input
 * and output float pointers plus a params list holding a CoordinateLookup and a filter, and they
 * cast both with as, so a mismatched filter gives a null reference when its Kernel is read.
 */
using System;
using System.Linq;
using CyriTix;

namespace Zenlelio.Micro.Processing
{
	/// <summary>
	/// Contains functions and delegates used during matrix decomposition and reconstruction.
	/// The delegates use unsafe pointers to perform the convolutions.
	/// </summary>
	public static partial class WaveletHelper
	{
		#region WaveletHelper routines

		/// <summary>
		/// Rounds size up to a length that can be halved decimationLevel times, rounding each odd
		/// value up before halving and then doubling back. For size 10, three levels and no dual
		/// tree: 10 halves to 5, 5 rounds to 6 and halves to 3, 3 rounds to 4 and halves to 2, and
		/// 2 doubled three times returns 16. If halving reaches 1 early the level count is cut:
		/// size 3 with five levels reaches 1 at the second step, so decimationLevel becomes 2 and 4
		/// is returned.
		/// </summary>
		public static int NextMinPowerOfTwo(ref int decimationLevel, int size, bool isDualTree)
		{
			#region exclude

			double intDivision;

			// Dual tree mode runs one level fewer, and each halved size above 4 is raised to a
			// multiple of four. For size 20 and two levels, the count drops to 1, 20 halves to 10
			// and rises to 12, 24 is returned, and the count is restored to 2.
			if (isDualTree)
			{
				intDivision = ((double)(size) / 2);

				//fix the parity
				if ((int)intDivision - intDivision != 0)
					size++;

				//fix the decimation level in dual tree
				decimationLevel = Math.Max(0, decimationLevel - 1);
			}

			int i;
			for (i = 0; i < decimationLevel; i++)
			{
				intDivision = ((double)(size) / 2);

				//fix the parity
				if ((int)intDivision - intDivision != 0)
					size++;

				size = size / 2;

				//fix the size in dual tree
				if (isDualTree && size > 4)
				{
					intDivision = ((double)(size) / 4);

					//make the size divisible by four
					while ((int)intDivision - intDivision != 0)
					{
						size++;

						intDivision = ((double)(size) / 4);
					}
				}

				if (size <= 1)
				{
					decimationLevel = i + 1;
					break;
				}
			}

			// Doubling uses the possibly reduced count, and in dual tree mode it runs before the
			// count is raised back by one. That raise only happens when the final halved size is
			// above 1.
			int newSizeForReadjustedLevel = size;
			for (int y = 0; y < decimationLevel; y++)
			{
				newSizeForReadjustedLevel *= 2;
			}

			if (isDualTree && size > 1)
				decimationLevel = decimationLevel + 1;

			return newSizeForReadjustedLevel;

			#endregion
		}

		/// <summary>
		/// Dual-tree wavelets get an AntoniniFilter only at level 0 and a MallatFilter at every
		/// other level; plain wavelets always get a MallatFilter. The caller must pair the result
		/// with the matching row routine, since MallatDecompositionStationary reads list[1] as a
		/// MallatFilter and the dual-tree routines read it as an AntoniniFilter.
		/// </summary>
		public static object GetWaveletFilter(
			Wavelet wavelet,
			int currentLevel,
			bool reconstruction)
		{
			// Dual tree and level = 0 means dt8_7
			if ((wavelet >= Wavelet.DualTreeComplex10) && (currentLevel == 0))
				return new AntoniniFilter(wavelet, reconstruction);

			// rest means dt15_17
			return new MallatFilter(wavelet, reconstruction);
		}

		/// <summary>
		/// Computes the extent of the split or rebuilt image for a 2D pass and returns a clone of
		/// bounds with the new sizes, lowering levels on the way if needed. Bit 1 of dimension
		/// turns on the X pass and bit 2 the Y pass. A plain, non-stationary split of 10 by 10 on
		/// both axes with three levels gives 16 by 16. In stationary mode X doubles to 32 and Y
		/// becomes 16 times 2 times 3 levels, or 96, with the levels stacked down Y.
		/// </summary>
		public static SubsetBounds GetBounds2d(
			SubsetBounds bounds,
			Wavelet wavelet,
			ref int levels,
			ProcessingDimensions dimension,
			bool stationary,
			bool reconstruction)
		{
			// Convenience variables
			int sizeX = bounds.SizeX;
			int sizeY = bounds.SizeY;
			bool isDualTree = ((wavelet >= Wavelet.DualTreeComplex10) && !reconstruction);
			bool firstLevelAdjust = ((wavelet >= Wavelet.DualTreeComplex10) && reconstruction);
			bool parallelDimX = (((int)dimension & 1) == 0) ? false : true;
			bool parallelDimY = (((int)dimension & 2) == 0) ? false : true;

			//parity of power of two calculation of size for level
			if (reconstruction && stationary)
			{
				// Reverses that stacking: Y is divided by the level count and each filtered axis
				// is halved, so 32 by 96 with three levels gives back 16 by 16.
				sizeY = sizeY / levels;
				if (parallelDimX)
					sizeX = sizeX / 2;
				if (parallelDimY)
					sizeY = sizeY / 2;
			}
			else
			{
				if (parallelDimX)
				{
					if (parallelDimY)
						WaveletHelper.NextMinPowerOfTwo(ref levels, firstLevelAdjust ? sizeY / 2 : sizeY, (isDualTree || firstLevelAdjust));

					sizeX = WaveletHelper.NextMinPowerOfTwo(ref levels, sizeX, (isDualTree || firstLevelAdjust));
					sizeX = sizeX * (stationary ? 2 : 1);
				}
				else
				{
					// When X is not filtered, a dual-tree split still halves X, rounding odd
					// widths up (7 gives 4), and a dual-tree rebuild doubles it.
					if (isDualTree)
					{
						sizeX += sizeX % 2;
						sizeX = sizeX / 2;
					}
					else
					{
						if (firstLevelAdjust)
							sizeX = sizeX * 2;
					}
				}

				if (parallelDimY)
				{
					sizeY = WaveletHelper.NextMinPowerOfTwo(ref levels, sizeY, (isDualTree || firstLevelAdjust));
					// Dual-tree and stationary splits double the Y extent, and a dual-tree rebuild
					// halves it.
					sizeY = sizeY * ((stationary || isDualTree) ? 2 : 1);
					sizeY = sizeY / (firstLevelAdjust ? 2 : 1);
				}
				sizeY = sizeY * (stationary ? levels : 1);
			}

			var reducedBounds = bounds.Clone();
			reducedBounds.SizeX = sizeX;
			reducedBounds.SizeY = sizeY;

			return reducedBounds;
		}

		/// <summary>
		/// Sizes the image the same way as GetBounds2d, plus a third axis named by dim3rd, which is
		/// filtered when bit 4 of dimension is set. The third axis is resized only when it has more
		/// than one slice. Before that, the X and Y extents are passed to NextMinPowerOfTwo only to
		/// lower levels, so all three axes share one level count.
		/// </summary>
		public static SubsetBounds GetBounds3d(
			SubsetBounds bounds,
			Wavelet wavelet,
			ref int levels,
			ProcessingDimensions dimension,
			bool stationary,
			bool reconstruction,
			ImageDimension dim3rd)
		{
			// Convenience variables
			int sizeX = bounds.SizeX;
			int sizeY = bounds.SizeY;
			int sizeZ = bounds.GetSize(dim3rd);
			bool isDualTree = ((wavelet >= Wavelet.DualTreeComplex10) && !reconstruction);
			bool firstLevelAdjust = ((wavelet >= Wavelet.DualTreeComplex10) && reconstruction);
			bool parallelDimX = (((int)dimension & 1) == 0) ? false : true;
			bool parallelDimY = (((int)dimension & 2) == 0) ? false : true;
			bool parallelDimZ = (((int)dimension & 4) == 0) ? false : true;

			if (reconstruction && stationary)
			{
				sizeY = sizeY / levels;

				if (sizeZ > 1 && parallelDimZ)
					sizeZ = sizeZ / 2;

				if (parallelDimX)
					sizeX = sizeX / 2;

				if (parallelDimY)
					sizeY = sizeY / 2;
			}
			else
			{
				if (sizeZ > 1)
				{
					if (parallelDimZ)
					{
						if (parallelDimX)
							WaveletHelper.NextMinPowerOfTwo(ref levels, sizeX, (isDualTree || firstLevelAdjust));

						if (parallelDimY)
							WaveletHelper.NextMinPowerOfTwo(ref levels, firstLevelAdjust ? sizeY / 2 : sizeY, (isDualTree || firstLevelAdjust));

						sizeZ = WaveletHelper.NextMinPowerOfTwo(ref levels, sizeZ, (isDualTree || firstLevelAdjust));
						// Stationary splits double the third axis only when at least one level
						// remains after clamping. Dual-tree splits double it and dual-tree
						// rebuilds halve it, as for Y.
						sizeZ = sizeZ * ((stationary && levels >= 1) ? 2 : 1);
						sizeZ = sizeZ * (isDualTree ? 2 : 1);
						sizeZ = sizeZ / (firstLevelAdjust ? 2 : 1);
					}
				}

				if (parallelDimX)
				{
					if (parallelDimY)
						WaveletHelper.NextMinPowerOfTwo(ref levels, firstLevelAdjust ? sizeY / 2 : sizeY, (isDualTree || firstLevelAdjust));
					sizeX = WaveletHelper.NextMinPowerOfTwo(ref levels, sizeX, (isDualTree || firstLevelAdjust));
					sizeX = sizeX * (stationary ? 2 : 1);
				}
				else
				{
					if (isDualTree)
					{
						sizeX += sizeX % 2;
						sizeX = sizeX / 2;
					}
					else
					{
						if (firstLevelAdjust)
							sizeX = sizeX * 2;
					}
				}
				if (parallelDimY)
				{
					sizeY = WaveletHelper.NextMinPowerOfTwo(ref levels, sizeY, (isDualTree || firstLevelAdjust));
					sizeY = sizeY * ((stationary || isDualTree) ? 2 : 1);
					sizeY = sizeY / (firstLevelAdjust ? 2 : 1);
				}
				sizeY = sizeY * (stationary ? levels : 1);
			}

			var reducedBounds = bounds.Clone();
			reducedBounds.SizeX = sizeX;
			reducedBounds.SizeY = sizeY;
			reducedBounds.SetSize(dim3rd, sizeZ);

			return reducedBounds;
		}

		/// <summary>
		/// Dual-tree splits produce complex float pixels, while plain splits and dual-tree rebuilds
		/// produce real float pixels, in gray or BGR form to match the input.
		/// </summary>
		public static PixelType GetOutputPixelType(PixelType inputPixelType, Wavelet wavelet, bool reconstruction)
		{
			bool isDualTree = ((wavelet >= Wavelet.DualTreeComplex10) && !reconstruction);
			bool firstLevelAdjust = ((wavelet >= Wavelet.DualTreeComplex10) && reconstruction);
			bool isColor = inputPixelType.GetIsColor();

			// Output pixel type is defined by Wavelet mode and input pixel type
			if (isDualTree)
			{
				if (!isColor)
					// Real ===> ComplexReal
					return PixelType.Gray64ComplexFloat;

				//Color ===> ColorComplexReal
				return PixelType.Bgr192ComplexFloat;
			}
			else if (!reconstruction || firstLevelAdjust)
			{
				if (!isColor)
					return PixelType.Gray32Float;
				else
					return PixelType.Bgr96Float;
			}

			// Plain reconstruction keeps the input pixel type
			return inputPixelType;
		}

		/// <summary>
		/// Returns one accessor covering the union of all the given bounds, created through the
		/// first accessor, so the array must hold at least one item.
		/// </summary>
		public static ImageAccessor GetSubband(ImageAccessor[] quadArray)
		{
			// Union between the smallest and the biggest accessors 
			// to be tethered
			var totalBounds = new SubsetBounds();
			foreach (var accessor in quadArray)
			{
				totalBounds.Union(accessor.Bounds);
			}

			// Get a new image matrix accessor for the rectangle
			return quadArray[0].CreateAccessor(totalBounds);
		}

		/// <summary>
		/// subBounds gives the size and start of one block. The four blocks sit two along Y and two
		/// along the third axis: LL at the start, HL one block down Y, HH one block along the third
		/// axis and LH one block along both. The start of subBounds is moved between calls and put
		/// back before returning.
		/// </summary>
		public static ImageAccessor[] GetQuadSubbandArray(ImageAccessor image, SubsetBounds subBounds, ImageDimension thirdDimension)
		{
			int halfSizeY = subBounds.SizeY;
			int sizeZ = subBounds.GetSize(thirdDimension);

			var imgLL = image.CreateAccessor(subBounds);

			subBounds.StartY += halfSizeY;
			var imgHL = image.CreateAccessor(subBounds);

			subBounds.SetStart(thirdDimension, subBounds.GetStart(thirdDimension) + sizeZ);
			subBounds.StartY -= halfSizeY;
			var imgHH = image.CreateAccessor(subBounds);

			subBounds.StartY += halfSizeY;
			var imgLH = image.CreateAccessor(subBounds);

			subBounds.StartY -= halfSizeY;
			subBounds.SetStart(thirdDimension, subBounds.GetStart(thirdDimension) - sizeZ);

			return new ImageAccessor[] { imgLL, imgHL, imgHH, imgLH };
		}

		/// <summary>
		/// Returns two blocks. For XZ and YZ the second is one block along the third axis, for XY
		/// it is one block down Y, and any other dimension returns null. The start of subBounds is
		/// restored before returning.
		/// </summary>
		public static ImageAccessor[] GetDuoSubbandArray(ImageAccessor image, SubsetBounds subBounds, ProcessingDimensions processinDimension, ImageDimension thirdDimension)
		{
			switch (processinDimension)
			{
				case ProcessingDimensions.XZ:
				case ProcessingDimensions.YZ:
					{
						int firstHalfSizeZ = subBounds.GetSize(thirdDimension);

						var imgLL = image.CreateAccessor(subBounds);

						subBounds.SetStart(thirdDimension, subBounds.GetStart(thirdDimension) + firstHalfSizeZ);
						var imgLH = image.CreateAccessor(subBounds);

						subBounds.SetStart(thirdDimension, subBounds.GetStart(thirdDimension) - firstHalfSizeZ);

						return new ImageAccessor[] { imgLL, imgLH };
					}
				case ProcessingDimensions.XY:
					{
						int firstHalfSizeY = subBounds.SizeY;

						var imgLL = image.CreateAccessor(subBounds);

						subBounds.StartY += firstHalfSizeY;
						var imgLH = image.CreateAccessor(subBounds);

						subBounds.StartY -= firstHalfSizeY;

						return new ImageAccessor[] { imgLL, imgLH };
					}
			}

			return null;
		}

		/// <summary>
		/// Returns an array of quad accessors from a specified subimage accesor
		/// following a level decomposition and two or three dimensional split.
		/// </summary>
		public static ImageAccessor[] SplitSubbands(ImageAccessor decomposedImage, int level, ProcessingDimensions dimension, bool skipLoLo)
		{
			// Remove dimension Z
			dimension = dimension & ~ProcessingDimensions.Z;
			// Z is cleared so the other overload never throws for it, and X is passed as the third
			// axis.
			return SplitSubbands(decomposedImage, level, dimension, skipLoLo, ImageDimension.X);
		}

		/// <summary>
		/// Returns an array of quad accessors from a specified subimage accesor
		/// following a level decomposition and two or three dimensional split.
		/// </summary>
		public static Imaging.ImageAccessor[] SplitSubbands(Imaging.ImageAccessor decomposedImage, int level, ProcessingDimensions dimension, bool skipLoLo, ImageDimension dim3rd)
		{
			// Setting Z always ends in NotSupportedException, and with no axis set the image
			// itself is returned in a one-item array. skipLoLo drops the first low-pass block from
			// the result.
			bool dimressD = ((dimension & ProcessingDimensions.X) == 0) ? false : true;
			bool dimressL = ((dimension & ProcessingDimensions.Y) == 0) ? false : true;
			bool dimressZ = ((dimension & ProcessingDimensions.Z) == 0) ? false : true;

			bool isComplex = decomposedImage.PixelType.IsComplex();

			// Because + binds tighter than >>, the extent is shifted right by level+1: width 512
			// gives 256 at level 0 and 128 at level 1.
			var sizeX = dimressD ? decomposedImage.Bounds.SizeX >> level + 1 : decomposedImage.Bounds.SizeX;
			var sizeY = dimressL ? decomposedImage.Bounds.SizeY >> level + 1 : decomposedImage.Bounds.SizeY;

			SubsetBounds recBounds = new SubsetBounds(sizeX, sizeY);
			recBounds.StartX = decomposedImage.Bounds.StartX;
			recBounds.StartY = decomposedImage.Bounds.StartY;

			var accLL = decomposedImage.CreateAccessor(recBounds);

			// Complex pixels split on both axes use a grid two blocks wide and four tall, with the
			// height halved once more: at level 0 a 256 by 256 image gives 128 by 64 blocks. The
			// right column holds accHL, accHH, accLH and ROIBounds from top down; below the top,
			// the left column holds accLL1, accHL1 and ROIBounds1.
			if (isComplex)
			{
				if (dimressD)
				{
					if (dimressL)
					{
						// 2D Needs a resize because it is the case with orthonormal wavelets
						sizeY = sizeY / 2;
						recBounds = new SubsetBounds(sizeX, sizeY);
						recBounds.StartX = decomposedImage.Bounds.StartX;
						recBounds.StartY = decomposedImage.Bounds.StartY;
						accLL = decomposedImage.CreateAccessor(recBounds);
					}
				}
				if (dimressD)
				{
					// 3 subbands fund ==> HL, LH and HH
					recBounds.StartX += sizeX;
					var accHL = decomposedImage.CreateAccessor(recBounds);
					if (dimressL)
					{
						recBounds.StartY += sizeY;
						var accHH = decomposedImage.CreateAccessor(recBounds);

						recBounds.StartY += sizeY;
						var accLH = decomposedImage.CreateAccessor(recBounds);

						recBounds.StartY += sizeY;
						var ROIBounds = decomposedImage.CreateAccessor(recBounds);

						recBounds.StartX -= sizeX;
						var ROIBounds1 = decomposedImage.CreateAccessor(recBounds);

						recBounds.StartY -= sizeY;
						var accHL1 = decomposedImage.CreateAccessor(recBounds);

						recBounds.StartY -= sizeY;
						var accLL1 = decomposedImage.CreateAccessor(recBounds);

						if (dimressZ)
							throw new NotSupportedException();

						if (!skipLoLo)
							return new ImageAccessor[] { accLL, accLL1, accHL, accHH, accHL1, ROIBounds1, accLH, ROIBounds };

						return new ImageAccessor[] { accHL, accHH, accHL1, ROIBounds1, accLH, ROIBounds };
					}
					else
					{
						if (dimressZ)
							throw new NotSupportedException();

						if (!skipLoLo)
							return new ImageAccessor[] { accLL, accHL };

						return new ImageAccessor[] { accHL };
					}
				}
				else if (dimressL)
				{
					if (dimressZ)
						throw new NotSupportedException();
					recBounds.StartY += sizeY;
					var rest = decomposedImage.CreateAccessor(recBounds);
					if (!skipLoLo)
						return new ImageAccessor[] { accLL, rest };

					return new ImageAccessor[] { rest };
				}
				else if (dimressZ)
				{
					throw new NotSupportedException();
				}
				// Nothing to split => Returned handle is the same image
				return new ImageAccessor[] { decomposedImage };
			}

			// Not complex image
			if (dimressD)
			{
				// Real pixels use plain quadrants: HL right of LL, HH diagonal and LH below LL,
				// returned in the order LL, HL, LH, HH.
				recBounds.StartX += sizeX;
				var accHL = decomposedImage.CreateAccessor(recBounds);

				if (dimressL)
				{
					recBounds.StartY += sizeY;
					var accHH = decomposedImage.CreateAccessor(recBounds);

					recBounds.StartX -= sizeX;
					var accLH = decomposedImage.CreateAccessor(recBounds);

					if (dimressZ)
						throw new NotSupportedException();

                    if (!skipLoLo)
						return new ImageAccessor[] { accLL, accHL, accLH, accHH };

					return new ImageAccessor[] { accHL, accLH, accHH };
				}

				if (dimressZ)
					throw new NotSupportedException();

				if (!skipLoLo)
					return new ImageAccessor[] { accLL, accHL };

				return new ImageAccessor[] { accHL };
			}

			if (dimressL)
			{
				if (dimressZ)
					throw new NotSupportedException();
				recBounds.StartY += sizeY;
				var accHH = decomposedImage.CreateAccessor(recBounds);
				if (!skipLoLo)
					return new ImageAccessor[] { accLL, accHH };

				return new ImageAccessor[] { accHH };
			}

			if (dimressZ)
				throw new NotSupportedException();

			// Nothing to split => Returned handle is the same image
			return new ImageAccessor[] { decomposedImage };
		}

		/// <summary>
		/// Copies input1 and then input2 into a new array in order; an empty input adds nothing.
		/// </summary>
		public static ImageAccessor[] ConcatenateArrays(ImageAccessor[] input1, ImageAccessor[] input2)
		{
			int j = 0;
			var concatenatedArray = new ImageAccessor[input1.Length + input2.Length];
			foreach (var item in input1) { concatenatedArray[j++] = item; }
			foreach (var item in input2) { concatenatedArray[j++] = item; }
			return concatenatedArray;
		}
		#endregion

		#region Matrices Decomposition/Reconstruction

		/// <summary>
		/// Performs convolution needed by Mallat decomposition algorithm in stationary mode
		/// </summary>
		public unsafe static void MallatDecompositionStationary(float* pInp, float* pOut, int nx, int mx, params object[] list)
		{
			// Convenience variables
			var h = (CoordinateLookup)list[0];
			// The first half of kernel holds the low-pass taps and the second half the high-pass
			// taps, each lenKern long. Every position i yields one low and one high sample with no
			// decimation: low results go to pOut[0..innerSize) and high results to
			// pOut[innerSize..2*innerSize), so pOut must hold twice innerSize.
			var kernel = (list[1] as MallatFilter).Kernel;
			int[] bounds = h.LookupArray;
			int lenKern = kernel.Length >> 1;
			int half = lenKern >> 1;
			int lowBound = h.LowerBound;
			// Offset of the first tap relative to i. For a 16-tap kernel, lenKern is 8, half is 4
			// and kernelStart is -3, so output i reads slots i-3 through i+4. Negative slots read
			// entries before LowerBound, so the lookup array must reach that far below it.
			int kernelStart = 1 - half - (lenKern & 1);
			int innerSize = h.InnerSize;

			// Do the convolution
			unsafe
			{
				fixed (float* pLKern = kernel, pHKern = &kernel[lenKern])
				{
					// Slot k maps to LookupArray[LowerBound + k], and that entry, not the slot, is
					// the index into pInp.
					fixed (int* pBounds = &bounds[lowBound])
					{
						for (int i = 0, b = kernelStart; i < innerSize; i++, b++)
						{
							float t1 = 0;
							float t2 = 0;
							// Because a counts down while j counts up, the taps are applied in
							// reverse order, which is a true convolution rather than a
							// correlation.
							for (int j = 0, a = lenKern - 1; j < lenKern; j++, a--)
							{
								var input = pInp[pBounds[b + j]];
								t1 += input * pLKern[a];
								t2 += input * pHKern[a];
							}
							pOut[i] = t1;
							pOut[i + innerSize] = t2;
						}
					}
				}
			}
		}

		/// <summary>
		/// Performs convolution needed by Mallat decomposition algorithm in dual tree mode
		/// </summary>
		public unsafe static void MallatDecompositionDualTree(float* pInp, float* pOut, int nx, int mx, params object[] list)
		{
			// Convenience variables
			CoordinateLookup h = (CoordinateLookup)list[0];
			// Low and high kernels may differ in length, with the high taps starting at
			// kern[KSizeL], and each kernel gets its own window. The output layout matches the
			// stationary pass: low results in the first innerSize slots and high results in the
			// next.
			AntoniniFilter norm = list[1] as AntoniniFilter;
			float[] kern = norm.Kernel;
			int[] bounds = h.LookupArray;
			int innerSize = h.InnerSize;
			int lenL = norm.KSizeL;
			int lenH = norm.KSizeH;
			int halfL = lenL >> 1;
			int halfH = lenH >> 1;
			int lowBound = h.LowerBound;

			// Do the convolution
			unsafe
			{
				fixed (float* pLKern = kern, pHKern = &kern[lenL])
				{
					fixed (int* pBounds = &bounds[lowBound])
					{
						for (int i = 0; i < innerSize; i++)
						{
							float t1 = 0;
							float t2 = 0;

							// The window start centres odd kernels: a 9-tap low kernel gives
							// startL = i-4 and reads slots i-4 to i+4, and a 7-tap kernel reads
							// i-3 to i+3. A 4-tap kernel reads i-1 to i+2.
							int startL = i + 1 - halfL - (lenL & 1);
							int startH = i + 1 - halfH - (lenH & 1);

							for (int j = 0, a = lenL - 1; j < lenL; j++, a--)
							{
								t1 += pInp[pBounds[startL + j]] * pLKern[a];
							}
							for (int j = 0, a = lenH - 1; j < lenH; j++, a--)
							{
								t2 += pInp[pBounds[startH + j]] * pHKern[a];
							}
							pOut[i] = t1;
							pOut[i + innerSize] = t2;
						}
					}
				}
			}
		}


		/// <summary>
		/// Split sample
		/// Performs split of even and odd positioned samples of a non-segmented
		/// 1D vector into the output vector.
		/// </summary>
		public unsafe static void DualTreeSplitSampleDecomposition(float* pInp, float* pOut, int nx, int mx, params object[] list)
		{
			// Even-indexed samples go to the front half and odd ones start at nx/2. For nx 6,
			// inputs 0, 2 and 4 land in outputs 0 to 2, and inputs 1, 3 and 5 in outputs 3 to 5;
			// DualTreeSplitSampleReconstruction undoes this.
			var halfSize = nx >> 1;
			for (int i = 0, j = 0, x = halfSize; i < nx; i++)
			{
				if (i % 2 == 0)
				{
					pOut[j++] = pInp[i];
				}
				else
				{
					pOut[x++] = pInp[i];
				}
			}
		}

		/// <summary>
		/// Performs convolution needed by Mallat reconstruction algorithm in Dual Tree mode
		/// </summary>
		public unsafe static void MallatReconstructionDualTree(float* pInp, float* pOut, int nx, int mx, params object[] list)
		{
			// Convenience variables
			var h = (CoordinateLookup)list[0];
			// pInp holds low samples in its first innerSize slots and high samples in the next, in
			// the layout the dual-tree split writes. Each half is filtered with its own kernel and
			// window, and the two sums are added into one output sample per position.
			var norm = list[1] as AntoniniFilter;
			float[] kern = norm.Kernel;
			int[] bounds = h.LookupArray;
			int lenL = norm.KSizeL;
			int lenH = norm.KSizeH;
			int innerSize = h.InnerSize;
			int halfL = lenL >> 1;
			int halfH = lenH >> 1;
			int lowBound = h.LowerBound;

			// Do the convolution
			unsafe
			{
				fixed (float* pLKern = kern, pHKern = &kern[lenL])
				{
					fixed (int* pBounds = &bounds[lowBound])
					{
						for (int i = 0; i < innerSize; i++)
						{
							float t1 = 0;
							float t2 = 0;

							int startL = i + 1 - halfL - (lenL & 1);
							int startH = i + 1 - halfH - (lenH & 1);

							for (int j = 0, a = lenL - 1; j < lenL; j++, a--)
							{
								t1 += pInp[pBounds[startL + j]] * pLKern[a];
							}
							for (int j = 0, a = lenH - 1; j < lenH; j++, a--)
							{
								// Input indices for the high branch are offset by innerSize so
								// they read the second half of pInp.
								t2 += pInp[innerSize + pBounds[startH + j]] * pHKern[a];
							}
							pOut[i] = t1 + t2;
						}
					}
				}
			}
		}

		/// <summary>
		/// Split sample
		/// Performs recreation of even and odd positioned samples of a non-segmented
		/// 1D vector into the output vector.
		/// </summary>
		public unsafe static void DualTreeSplitSampleReconstruction(float* pInp, float* pOut, int nx, int mx, params object[] list)
		{
			// For nx 6, outputs 0, 2 and 4 take inputs 0 to 2, and outputs 1, 3 and 5 take inputs
			// 3 to 5, restoring the order the split sample pass separated.
			int halfSize = nx >> 1;
			for (int i = 0, j = 0, x = halfSize; i < nx; i++)
			{
				if (i % 2 == 0)
				{
					pOut[i] = pInp[j++];
				}
				else
				{
					pOut[i] = pInp[x++];
				}
			}
		}

		#endregion

		public enum IndexMode
		{
			FullArray = 0,
			HalfArray = 1,
			QuarterArray = 2,
			// Names that callers of another version use: they act as the default
			GappedAndDeinterlaced,
			Interlaced,
		}
	}
}

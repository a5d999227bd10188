/*
 * Sizes, lays out and fills a multi-resolution pyramid inside an ImageDocument. GetBounds2d and
 * GetBounds3d pick the working size and may lower the level count. InitializePyramidImage2d and
 * InitializePyramidImage3d then clear the document, add one group of sub-blocks per level and
 * return IDs that RemoveSubBlocksByIds can later dispose and drop before it realigns what remains.
 * GetPyramidFilter turns a DecimationFilter into a PyramidFilter, which PyramidKernel and
 * PyramidKernelShift use with a CoordinateLookup to reduce one line to half as many samples.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;

using Zenlelio.Micro;
using CyriTix;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.DataStructures;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;

namespace Zenlelio.Micro.Processing
{
	/// <summary>
	/// Provides methods to create and sequentially fill multiscale objects.
	/// </summary>
	public static class MultiResolutionHelper
	{
		#region Public/Static interface


		#region Filters.Multiresolution

		/// <summary>
		/// Vereinfachter Zugriff auf Gewichtungsfilter.
		/// </summary>
		/// <param name="pyramidKind">Der verwendete Filter.</param>
		/// <param name="sigma">Das Maß an Glättung bei Gauß-Filter.</param>
		public static object GetPyramidFilter(DecimationFilter pyramidKind, double sigma)
		{
			switch (pyramidKind)
			{
				// GaussianIir has no kernel object, so callers get null here; Pyramid3d handles
				// that case with a Gaussian blur and an affine resampling.
				case DecimationFilter.GaussianIir:
					return null;
				// Both Gaussian variants use the sigma as given; the level-dependent sigma is
				// worked out by the caller, as in Pyramid3d.GetFilter.
				case DecimationFilter.LevelAdaptiveGaussian:
				case DecimationFilter.GaussianFir:
					return new PyramidFilter(sigma);
				case DecimationFilter.BSplineOrder1:
					return new PyramidFilter(1);
				case DecimationFilter.BSplineOrder2:
					return new PyramidFilter(2);
				case DecimationFilter.BSplineOrder3:
					return new PyramidFilter(3);
			}
			throw new NotSupportedException();
		}
		/// <summary>
		/// Gets the minimum power of two that contains size.
		/// </summary>
		public static int NextMinPowerOfTwo(ref int decimationLevel, int size)
		{
			return WaveletHelper.NextMinPowerOfTwo(ref decimationLevel, size, false);
		}

		/// <summary>
		/// Berechnet die Grenzen der Subsets abhängig vom Padding.
		/// </summary>
		/// <param name="bounds">Die ursprünglichen Grenzen.</param>
		/// <param name="levels">Die Zahl der Stufen.</param>
		/// <returns>Die "gepaddeten" Grenzen.</returns>
		public static SubsetBounds GetBounds2d(SubsetBounds bounds, ref int levels, bool padPow2)
		{
			// WaveletHelper returns Haar-padded bounds over X and Y and may lower levels through
			// the ref parameter; with padPow2 set, that result is returned unchanged.
			SubsetBounds nb = WaveletHelper.GetBounds2d(bounds, Wavelet.Haar, ref levels, ProcessingDimensions.X | ProcessingDimensions.Y, false, false);

			// Without padding, the sizes are instead cropped down to a multiple of 2^levels, and
			// levels drops until the shorter side holds one such block. If levels is 7 here for
			// 100x60, pot 128 and 64 give 0 for side 60, 32 fits, so levels ends at 5 and the size
			// is 96x32.
			if (!padPow2)
			{
				int pot = (int)Math.Pow(2, levels);
				int s = Math.Min(bounds.SizeX, bounds.SizeY);

				while ((s / pot) * pot <= 0)
				{
					pot = (int)Math.Pow(2, --levels);
				}

				nb.SizeX = Math.Max(1, (bounds.SizeX / pot) * pot);
				nb.SizeY = Math.Max(1, (bounds.SizeY / pot) * pot);
			}

			return nb;
		}

		/// <summary>
		/// Berechnet die Begrenzungen abhängig vom Padding.
		/// </summary>
		/// <param name="bounds">Die ursprünglichen Grenzen.</param>
		/// <param name="levels">Die Zahl der Resolutions-Stufen.</param>
		/// <param name="dim3rd">Die betrachtete dritte Dimension.</param>
		/// <returns>Die "gepaddeten" Grenzen.</returns>
		public static SubsetBounds GetBounds3d(SubsetBounds bounds, ref int levels, ImageDimension dim3rd, bool padPow2)
		{
			SubsetBounds nb = WaveletHelper.GetBounds3d(bounds, Wavelet.Haar, ref levels, ProcessingDimensions.All, false, false, dim3rd);

			if (!padPow2)
			{
				int pot = (int)Math.Pow(2, levels);
				// The smallest of the three sides sets how far levels must drop, so a stack of 8
				// planes caps levels at 3 however large X and Y are.
				int s = Math.Min(bounds.GetSize(dim3rd), Math.Min(bounds.SizeX, bounds.SizeY));

				while ((s / pot) * pot <= 0)
				{
					pot = (int)Math.Pow(2, --levels);
				}

				nb.SizeX = Math.Max(1, (bounds.SizeX / pot) * pot);
				nb.SizeY = Math.Max(1, (bounds.SizeY / pot) * pot);
				nb.SetSize(dim3rd, Math.Max(1, (bounds.GetSize(dim3rd)) / pot * pot));
			}

			return nb;
		}

		/// <summary>
		/// Erzeugt die Subblocks für ein Bild und gibt deren IDs zurück.
		/// </summary>
		/// <param name="imageDocument">Der Bild-Container.</param>
		/// <param name="initBounds">Die Bildmaße.</param>
		/// <param name="dim3rd">Die betrachtete 3. Dimension.</param>
		/// <param name="levels">Die Zahl der Pyramidenstufen.</param>
		/// <param name="pixelType">Der erwünschte Bildtyp.</param>
		public static int[] InitializePyramidImage3d(ImageDocument imageDocument, SubsetBounds initBounds, ImageDimension dim3rd, int levels, PixelType pixelType)
		{
			ImageSubBlockCollection sbs = null;
			ArrayContainer<int> trackIds = new ArrayContainer<int>();

			SubsetBounds bounds = initBounds.Clone();
			int cW = bounds.SizeX;
			int cH = bounds.SizeY;
			int cD = bounds.GetSize(dim3rd);

			imageDocument.SubBlocks.Clear();

			// Each level shifts the full sizes right by its number: for 64x32x16, level 1 uses
			// 32x16x8. Three blocks of xs by ys by zs go to (0, ys, zs), (0, ys, 0) and (0, 0, zs)
			// in X, Y and dim3rd.
			for (int level = 1; level <= levels; ++level)
			{
				int xs = cW >> level;
				int ys = cH >> level;
				int zs = cD >> level;

				bounds.StartX = 0; bounds.StartY = ys;
				bounds.SizeX = xs; bounds.SizeY = ys;

				bounds.SetStart(dim3rd, zs);
				bounds.SetSize(dim3rd, zs);
				sbs = Create2dSubBlocks(bounds, pixelType);
				imageDocument.SubBlocks.Add(sbs);
				foreach (ImageSubBlock sb in sbs) trackIds.Add(sb.UniqueId);

				bounds.SetStart(dim3rd, 0);
				bounds.SetSize(dim3rd, zs);
				sbs = Create2dSubBlocks(bounds, pixelType);
				// The IDs of this block at (0, ys, 0) are not recorded, so RemoveSubBlocksByIds
				// with the returned list leaves it in the document.
				imageDocument.SubBlocks.Add(sbs);

				bounds.StartY = 0;
				bounds.SetStart(dim3rd, zs);
				bounds.SetSize(dim3rd, zs);
				sbs = Create2dSubBlocks(bounds, pixelType);
				imageDocument.SubBlocks.Add(sbs);
				foreach (ImageSubBlock sb in sbs) trackIds.Add(sb.UniqueId);

				if (level > 1) // 1st bounds become image size
				{
					// From level 2 on, an extra block of width xs starts at x = xs, with the
					// height and depth of the previous level; for 64x32x16 at level 2 it is
					// 16x16x8 at x 16.
					bounds.StartX = xs; bounds.SizeY = cH >> (level - 1);
					bounds.SetStart(dim3rd, 0);
					bounds.SetSize(dim3rd, cD >> (level - 1));
					sbs = Create2dSubBlocks(bounds, pixelType);
					imageDocument.SubBlocks.Add(sbs);
					foreach (ImageSubBlock sb in sbs) trackIds.Add(sb.UniqueId);
				}
			}

			bounds.StartX = 0; bounds.SizeX = cW >> levels;
			bounds.SizeY = cH >> levels; bounds.SetStart(dim3rd, 0);
			bounds.SetSize(dim3rd, cD >> levels);

			sbs = Create2dSubBlocks(bounds, pixelType);
			imageDocument.SubBlocks.Add(sbs);
			foreach (ImageSubBlock sb in sbs) trackIds.Add(sb.UniqueId);

			imageDocument.RecalculateBounds();
			imageDocument.RaiseDataChanged();

			return trackIds.Items;
		}

		/// <summary>
		/// Erzeugt die Subblocks für ein Bild 2d.
		/// </summary>
		/// <param name="imageDocument">The image document.</param>
		/// <param name="initBounds">The image size.</param>
		/// <param name="levels">the number of pyramid levels.</param>
		/// <param name="pixelType">the target image pixel type.</param>
		public static int[] InitializePyramidImage2d(ImageDocument imageDocument, SubsetBounds initBounds, int levels, PixelType pixelType)
		{
			ImageSubBlockCollection sbs = null;
			ArrayContainer<int> trackIds = new ArrayContainer<int>();

			SubsetBounds bounds = initBounds.Clone();
			int cW = bounds.SizeX;
			int cH = bounds.SizeY;
			imageDocument.SubBlocks.Clear();

			// Per level, a block of xs by ys at (0, ys) is added without recording its IDs, and
			// from level 2 on a recorded block at (xs, 0) has the previous level's height. For
			// 64x32 and two levels this gives 32x16 at (0,16), 16x8 at (0,8), 16x16 at (16,0) and
			// a 16x8 block at the origin.
			for (int level = 1; level <= levels; ++level)
			{
				int xs = cW >> level;
				int ys = cH >> level;

				bounds.StartX = 0;
				bounds.StartY = ys;
				bounds.SizeX = xs;
				bounds.SizeY = ys;

				sbs = Create2dSubBlocks(bounds, pixelType);

				imageDocument.SubBlocks.Add(sbs);

				if (level > 1) // 1st bounds become image size
				{
					bounds.StartY = 0;
					bounds.StartX = xs;
					bounds.SizeY = cH >> (level - 1);
					sbs = Create2dSubBlocks(bounds, pixelType);
					imageDocument.SubBlocks.Add(sbs);

					foreach (ImageSubBlock sb in sbs) trackIds.Add(sb.UniqueId);
				}
			}

			bounds.StartX = 0; bounds.StartY = 0;
			bounds.SizeX = cW >> levels;
			bounds.SizeY = cH >> levels;
			sbs = Create2dSubBlocks(bounds, pixelType);
			imageDocument.SubBlocks.Add(sbs);

			foreach (ImageSubBlock sb in sbs) trackIds.Add(sb.UniqueId);

			imageDocument.RecalculateBounds();
			imageDocument.RaiseDataChanged();

			return trackIds.Items;
		}

		/// <summary>
		/// Entfernt die Blöcke, deren IDs übergeben wurden
		/// </summary>
		/// <param name="image">Ein Bildcontainer.</param>
		/// <param name="removalIds">Die IDs der zu entfernenden Blöcke.</param>
		public static void RemoveSubBlocksByIds(ImageDocument image, int[] removalIds, bool organize)
		{
			// Matching blocks are disposed before they are taken out of the collection; Contains
			// is a linear search, so the cost grows with blocks times IDs.
			foreach (ImageSubBlock sb in image.SubBlocks)
				if (removalIds.Contains(sb.UniqueId)) sb.Dispose();

			image.SubBlocks.Remove(block => removalIds.Contains(block.UniqueId));

			ImageSubBlockCollection sbc = image.SubBlocks;
			if (sbc.Count > 0)
			{
				SubsetBounds firstBounds = sbc[0].Bounds;
				foreach (ImageSubBlock sb in sbc)
				{
					SubsetBounds ssb = sb.Bounds.Clone();
					if (organize)
					{
						// Centring puts each block in the middle of the first one: a block 16 wide
						// under a first block 64 wide starts at (64 - 16) >> 1 = 24. Only the X
						// and Y starts change.
						ssb.StartX = (firstBounds.SizeX - ssb.SizeX) >> 1;
						ssb.StartY = (firstBounds.SizeY - ssb.SizeY) >> 1;
					}
					else { ssb.StartX = 0; ssb.StartY = 0; }

					sb.Reinitialize(sb.PixelType, ssb, ssb);
				}
			}

			image.RecalculateBounds();
			image.RaiseDataChanged();
		}

		#endregion


		#region INPLACE

		/// <summary>
		/// Halves one line: output io is the sum of kn inputs times the kernel read backwards, the
		/// inputs found through the lookup array from position lo + 2*io relative to LowerBound.
		/// list[0] must be a CoordinateLookup and list[1] a PyramidFilter. With 17 taps, lo is -8,
		/// so output io is centred on input 2*io; there are InnerSize / 2 outputs, rounded down.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe static void PyramidKernel(float* pInp, float* pOut, int nx, int mx, params object[] list)
		{
			CoordinateLookup cl = (CoordinateLookup)list[0];
			float[] kernel = (list[1] as PyramidFilter).Kernel;

			int[] index = cl.LookupArray;

			int kn = kernel.Length;
			int kw = kn >> 1;
			int lb = cl.LowerBound;
			// For odd kn, lo is -kw; for even kn it is 1 - kw, e.g. -1 for 4 taps.
			int lo = 1 - kw - kn % 2;
			int lc = cl.InnerSize >> 1;

			fixed (float* ak = kernel)
			{
				// Pinning at index[lb] lets ai take negative offsets down to lo, so the lookup
				// array must hold entries before LowerBound for the left edge.
				fixed (int* ai = &index[lb])
				{
					for (int io = 0, ii = lo; io < lc; ++io, ii += 2)
					{
						float acc = 0f;
						// Reading the kernel backwards makes this a convolution; for the symmetric
						// kernels PyramidFilter builds, it gives the same sum as a correlation.
						for (int j = 0, jj = kn - 1; j < kn; ++j, --jj)
						{
							float d = pInp[ai[ii + j]];
							acc += d * ak[jj];
						}

						pOut[io] = acc;
					}
				}
			}
		}

		/// <summary>
		/// Same reduction as PyramidKernel, but the results go to pOut[lc] onward, the second half
		/// of an output line of 2*lc samples; the first half is not written.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe static void PyramidKernelShift(float* pInp, float* pOut, int nx, int mx, params object[] list)
		{
			CoordinateLookup cl = (CoordinateLookup)list[0];
			float[] kernel = (list[1] as PyramidFilter).Kernel;

			int[] index = cl.LookupArray;

			int kn = kernel.Length;
			int kw = kn >> 1;
			int lb = cl.LowerBound;
			int lo = 1 - kw - kn % 2;
			int lc = cl.InnerSize >> 1;

			fixed (float* ak = kernel)
			{
				fixed (int* ai = &index[lb])
				{
					for (int io = 0, ii = lo; io < lc; ++io, ii += 2)
					{
						float acc = 0f;
						for (int j = 0, jj = kn - 1; j < kn; ++j, --jj)
						{
							float d = pInp[ai[ii + j]];
							acc += d * ak[jj];
						}

						pOut[io + lc] = acc;
					}
				}
			}
		}
		#endregion


		#endregion


		#region Internal interface

		/// <summary>
		/// Recursively cuts bounds into slices of size 1 along each listed dimension from
		/// startDimensionIndex on, and creates one initialised block per combination. A Z range
		/// starting at 4 with size 4 and no further dimensions adds four blocks with Z starts 4 to
		/// 7; a range of size 0 adds none.
		/// </summary>
		private static void AddSubBlocks(ImageSubBlockCollection subBlocks, SubsetBounds bounds, ImageDimension[] dimensions, int startDimensionIndex, PixelType pixelType)
		{
			if (dimensions == null) dimensions = bounds.GetContainedDimensions(false);
			if (startDimensionIndex >= dimensions.Length)
			{
				ImageSubBlock isb = new ImageSubBlock();
				isb.Initialize(pixelType, bounds);
				subBlocks.Add(isb);

				return;
			}

			ImageDimensionRange range = bounds.GetRange(dimensions[startDimensionIndex]);
			for (int i = range.Start; i < range.Start + range.Size; ++i)
			{
				SubsetBounds nb = bounds.Clone();
				nb.SetStart(range.Dimension, i);
				nb.SetSize(range.Dimension, 1);
				AddSubBlocks(subBlocks, nb, dimensions, startDimensionIndex + 1, pixelType);
			}
		}

		private static ImageSubBlockCollection Create2dSubBlocks(SubsetBounds bounds, PixelType pixelType)
		{
			var dims = bounds.GetContainedDimensions(false);
			ImageSubBlockCollection result = new ImageSubBlockCollection();
			AddSubBlocks(result, bounds, dims, 0, pixelType);
			return result;
		}

		#endregion
	}
}

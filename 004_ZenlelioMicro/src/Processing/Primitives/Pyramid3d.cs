/*
 * Runs one pyramid reduction step on 3D data along the axes in TilingDimension. GetTilingReference
 * computes the input box and builds the per-axis lookups that the kernel passes need, so it must
 * run before Execute unless the lookups are set directly. Execute pads Input once by
 * PaddingBorder, then either runs the kernel passes or, for GaussianIir, applies a Gaussian blur
 * and then a nearest-neighbour affine resampling. Sizes and level counts come from
 * MultiResolutionHelper.GetBounds3d.
 */
using System;
using System.Linq;

using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Numerics;

namespace Zenlelio.Micro.Processing.Primitives
{
	/// <summary>
	/// Pakett für Downsampling-Filter, die in Grafikkarten eingesetzt werden können.
	/// </summary>
	public class Pyramid3d : FilterBase3d
	{
		#region Properties

		public ProcessingDimensions TilingDimension { get; set; }
		public CoordinateLookup CoordLookupX { get; set; }
		public CoordinateLookup CoordLookupY { get; set; }
		public CoordinateLookup CoordLookupZ { get; set; }

		public Image3dBorder PaddingBorder { get; set; }

		/// <summary>
		/// The kernels cast this to PyramidFilter, so it must hold one for every filter but
		/// GaussianIir.
		/// </summary>
		public object Filter { get; set; }
		public int Level { get; set; }
		public int AllLevels { get; set; }
		public double Sigma { get; set; }
		public ImageDimension Dim3rd { get; set; }
		public bool PadPow2 { get; set; }
		public DecimationFilter DecimationFilter { get; set; }

		/// <summary>
		/// Runs the primitive.
		/// </summary>
		public override void Execute()
		{
			// The border is applied once and then cleared, so a later Execute or GetBorder3d sees
			// no padding.
			Input.InflateSize(PaddingBorder);
			PaddingBorder = Image3dBorder.Empty;

			if (this.DecimationFilter != DecimationFilter.GaussianIir)
			{
				using (ImageDataLock ldl = new ImageDataLock(Input, Output))
				{
					ExecuteOnData(Input.Data, Output.Data);
				}
			}
			else
			{
				Gauss3d gd = new Gauss3d(true);
				gd.Dimension = TilingDimension;
				gd.SigmaX = gd.SigmaY = gd.SigmaZ = this.Sigma;
				gd.ExecuteSite = this.ExecuteSite;
				gd.Execute(Input, Input);
				gd.ExecuteSite = null;

				Affine3d af = new Affine3d();
				af.Interpolation = Interpolation.NearestNeighbour;
				Matrix m = new Matrix(3, 4, true);

				// Scale 2x
				if ((TilingDimension & ProcessingDimensions.X) != 0) m[0, 0] = 2d;
				if ((TilingDimension & ProcessingDimensions.Y) != 0) m[1, 1] = 2d;
				if ((TilingDimension & ProcessingDimensions.Z) != 0) m[2, 2] = 2d;

				// The Y and Z translations are set only when all axes are tiled, and they use
				// Input's height and depth, which already include the padding.
				if (TilingDimension == ProcessingDimensions.All)
				{
					// Shift half a node meaning full pixel:
					m[1, 3] = -Input.Height;
					m[2, 3] = -Input.Depth;
				}

				af.Matrix = (double[,])m;
				af.ExecuteSite = this.ExecuteSite;
				af.Execute(Input, Output);
				af.ExecuteSite = null;
			}
		}

		/// <summary>
		/// Runs the method on data.
		/// </summary>
		/// <param name="inputData">The input data.</param>
		/// <param name="outputData">The output data.</param>
		public virtual unsafe void ExecuteOnData(Image3dData inputData, Image3dData outputData)
		{
			if (this.DecimationFilter == DecimationFilter.GaussianIir)
				throw new NotSupportedException();

			PixelType pt = inputData.PixelType;
			// Only Gray16 is processed; other pixel types return without writing Output, matching
			// SupportsInputPixelType.
			if (pt != PixelType.Gray16) return;

			// With all axes tiled, X reads Input into Output, then Y and Z run in place on Output
			// with the shift variant. A single axis uses one plain pass, and any other axis
			// combination does nothing.
			if (this.TilingDimension == ProcessingDimensions.All)
			{
				RunKernelX(inputData, outputData, new KernelFloatSeparable(MultiResolutionHelper.PyramidKernel), CoordLookupX, this.Filter);
				RunKernelY(outputData, outputData, new KernelFloatSeparable(MultiResolutionHelper.PyramidKernelShift), CoordLookupY, this.Filter);
				RunKernelZ(outputData, outputData, new KernelFloatSeparable(MultiResolutionHelper.PyramidKernelShift), CoordLookupZ, this.Filter);
			}
			else if (this.TilingDimension == ProcessingDimensions.X)
			{
				RunKernelX(inputData, outputData, new KernelFloatSeparable(MultiResolutionHelper.PyramidKernel), CoordLookupX, this.Filter);
			}
			else if (this.TilingDimension == ProcessingDimensions.Y)
			{
				RunKernelY(inputData, outputData, new KernelFloatSeparable(MultiResolutionHelper.PyramidKernel), CoordLookupY, this.Filter);
			}
			else if (this.TilingDimension == ProcessingDimensions.Z)
			{
				RunKernelZ(inputData, outputData, new KernelFloatSeparable(MultiResolutionHelper.PyramidKernel), CoordLookupZ, this.Filter);
			}
		}

		/// <summary>
		/// Gets the filter.
		/// </summary>
		/// <returns>Ein Gewichtungfilter.</returns>
		public object GetFilter()
		{
			double sigma = this.Sigma;
			if (this.DecimationFilter == DecimationFilter.LevelAdaptiveGaussian)
				sigma = Math.Max(0.7, this.Sigma * (this.Level + 1) / this.AllLevels);

			return MultiResolutionHelper.GetPyramidFilter(this.DecimationFilter, sigma);
		}

		/// <summary>
		/// Berechnet die Anzahl der mit diesem filterring durchführbaren Downsampling-Level.
		/// </summary>
		/// <returns>Die Anzahl Level.</returns>
		public int GetMaxDecimationLevel(SubsetBounds bounds)
		{
			// Starting at int.MaxValue lets GetBounds3d lower levels to the largest count the size
			// allows; the returned bounds are discarded.
			int levels = int.MaxValue;
			MultiResolutionHelper.GetBounds3d(bounds, ref levels, Dim3rd, PadPow2);

			return levels;
		}

		/// <summary>
		/// Gets the border.
		/// </summary>
		/// <returns>The padding border.</returns>
		public Image3dBorder GetPaddingBorder(SubsetBounds inputBounds)
		{
			Image3dBorder border = Image3dBorder.Empty;
			if (this.Level > 0) return border;

			SubsetBounds level0 = GetBounds(inputBounds);

			// Offsets are the growth from the input size to the level-0 bounds, e.g. 28 if an
			// input 100 wide maps to 128. Cropped bounds give zero or negative offsets, and then
			// no border is made.
			int xOff = level0.SizeX - inputBounds.SizeX;
			int yOff = level0.SizeY - inputBounds.SizeY;
			int zOff = level0.GetSize(this.Dim3rd) - inputBounds.GetSize(this.Dim3rd);

			if (xOff > 0 || yOff > 0 || zOff > 0)
				border = new Image3dBorder(0, 0, 0, xOff, yOff, zOff, BorderMode.Repeat);

			return border;
		}

		public Int32Box GetTilingReference(Int32Box inputBoundingBox, Int32Box outputBoundingBox)
		{
			// The input width along X is twice the output width; each size is then shifted right
			// by Level, with a floor of 1.
			int inputWidth = ((this.TilingDimension &ProcessingDimensions.X) != 0) ? 2 * outputBoundingBox.Width : outputBoundingBox.Width;

			int w = Math.Max(1, inputWidth >> this.Level);
			int h = Math.Max(1, outputBoundingBox.Height >> this.Level);
			int d = Math.Max(1, outputBoundingBox.Depth >> this.Level);

			Int32Box result = new Int32Box(0, 0, 0, w, h, d);

			if (this.DecimationFilter != DecimationFilter.GaussianIir)
			{
				// ExecuteOnData relies on the lookups built here, each sized against the largest
				// of w, h and d. GaussianIir has no PyramidFilter, so GetCoordinateLookup would
				// throw for it.
				CoordLookupX = GetCoordinateLookup(w, Math.Max(d, Math.Max(w, h)));
				CoordLookupY = GetCoordinateLookup(h, Math.Max(d, Math.Max(w, h)));
				CoordLookupZ = GetCoordinateLookup(d, Math.Max(d, Math.Max(w, h)));
			}

			return result;
		}

		#endregion


		#region Implementation of FilterBase3d

		public override bool SupportsInputPixelType(PixelType pixelType)
		{
			return pixelType == PixelType.Gray16;
		}

		public override SubsetBounds GetBounds(SubsetBounds referenceBounds)
		{
			int levels = this.AllLevels;
			SubsetBounds result = MultiResolutionHelper.GetBounds3d(referenceBounds, ref levels, this.Dim3rd, this.PadPow2);

			return result;
		}

		public override Image3dBorder GetBorder3d()
		{
			return this.PaddingBorder;
		}

		#endregion


		#region Helpers

		private CoordinateLookup GetCoordinateLookup(int size, int maxSize)
		{
			// The filter is rebuilt on each call from DecimationFilter, Sigma and Level, and only
			// its length shapes the mirrored lookup.
			PyramidFilter pf = GetFilter() as PyramidFilter;
			if (pf != null)
			{
				int kn = pf.Kernel.Length;
				return WaveletHelper.GenerateIndizes(kn, size, maxSize, BorderMode.Reflect, WaveletHelper.IndexMode.FullArray);
			}

			throw new NotSupportedException();
		}

		#endregion
	}
}

/*
 * Reconstructs wavelet coefficients of a tile, filtering along Y and then along X with separable
 * kernels chosen by GetKernelFunction. An axis is filtered only when it is set in both
 * ProcessingDimension and TilingDimension. GetTilingReference must run before Execute, because it
 * fills CoordLookupX and CoordLookupY, which ExecuteOnData passes to the kernels together with
 * Filter. GetPaddingBorder and GetBounds tell the tiling how much input is needed for a result.
 * Dual-tree wavelets (values from DualTreeComplex10 upward) are handled differently throughout. Their
 * lookups are half as long and use constant borders, and their input is converted from complex to
 * real before the Y pass.
 */
using System;
using System.Linq;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Processing.Primitives
{
	public partial class WaveletReconstruction2d : FilterBase2d
	{
		/// <summary>
		/// get/set processing dimensions
		/// </summary>
		public ProcessingDimensions ProcessingDimension { get; set; }

		/// <summary>
		/// get/set tiling dimensions
		/// </summary>
		public ProcessingDimensions TilingDimension { get; set; }

		/// <summary>
		/// get/set the x axis coordinate lookup array
		/// </summary>
		public CoordinateLookup CoordLookupX { get; set; }

		/// <summary>
		/// get/set the y axis coordinate lookup array
		/// </summary>
		public CoordinateLookup CoordLookupY { get; set; }

		/// <summary>
		/// get/set padding from external border
		/// </summary>
		public Image2dBorder PaddingBorder { get; set; }

		/// <summary>
		/// get/set tiling context to use
		/// </summary>
		public TileContext TileContext { get; set; }

		/// <summary>
		/// the type of wavelet filter to use
		/// </summary>
		public Wavelet Wavelet { get; set; }

		/// <summary>
		/// get/set the wavelet filter to use
		/// </summary>
		public object Filter { get; set; }

		/// <summary>
		/// get/set the number of padded output levels
		/// </summary>
		public int AllLevels { get; set; }

		/// <summary>
		/// get/set the decimation level
		/// </summary>
		public int Level { get; set; }

		/// <summary>
		/// get/set whether the stationary transform is used
		/// </summary>
		public bool Stationary { get; set; }

		/// <summary>
		/// Gets the last dimension of the processing dimension.
		/// </summary>		
		public ProcessingDimensions LastDimension
		{
			get
			{
				// X overrides Y because X is filtered after Y in ExecuteOnData. With both axis
				// flags set the result is XAxis, and with neither it is None.
				ProcessingDimensions result = ProcessingDimensions.None;
				if ((ProcessingDimension & ProcessingDimensions.Y) != ProcessingDimensions.None)
				{
					result = ProcessingDimensions.Y;
				}
				if ((ProcessingDimension & ProcessingDimensions.X) != ProcessingDimensions.None)
				{
					result = ProcessingDimensions.X;
				}
				return result;
			}
		}

		/// <summary>
		/// Gets a value indicating whether to use combined dimensions.
		/// </summary>		
		public bool UsesCombinedDimensions
		{
			// Exact equality: only the Combined value counts, not any other mix of flags.
			get { return this.TilingDimension == ProcessingDimensions.Combined; }
		}

		/// <summary>
		/// reconstruct 2d
		/// </summary>
		public override void Execute()
		{
			// do reconstruction
			Input.InflateSize(this.PaddingBorder);
			// The padding is applied once and then reset, so a repeated Execute does not grow the
			// input again and GetBorder2d reports an empty border.
			this.PaddingBorder = Image2dBorder.Empty;

			using (ImageDataLock lockAll = new ImageDataLock(this.Input, this.Output))
			{
				this.ExecuteOnData(this.Input.Data, this.Output.Data);
			}
		}

		public virtual void ExecuteOnData(Image2dData inputData, Image2dData outputData)
		{
			var kernel = this.GetKernelFunction();
			// A stationary combined run uses a separate intermediate image with the input's size
			// and the output's pixel type and border. Whichever pass comes last writes straight
			// into outputData.
			if (this.Stationary && this.UsesCombinedDimensions)
			{
				var lastDimension = this.LastDimension;
				using (Image2d intermediate = new Image2d(inputData.width, inputData.height, outputData.PixelType, outputData.border))
				using (new ImageDataLock(intermediate))
				{
					Image2dData intermediateData = intermediate.Data;
					if ((this.ProcessingDimension & ProcessingDimensions.Y) != ProcessingDimensions.None
						&& (this.TilingDimension & ProcessingDimensions.Y) != ProcessingDimensions.None)
					{
						if (lastDimension == ProcessingDimensions.Y)
						{
							// When Y is the last axis, Y writes directly to the output.
							intermediateData = outputData;
						}

						// The conversion works on inputData before the Y kernel reads it.
						if (this.Wavelet >= Wavelet.DualTreeComplex10)
						{
							// convert array from complex to real
							this.MakeReal(inputData);
						}

						// y axis filtering
						this.RunKernelY(inputData, intermediateData, kernel, new object[] { this.CoordLookupY, this.Filter });
						// The X pass then reads the Y result.
						inputData = intermediateData;
					}

					if ((this.ProcessingDimension & ProcessingDimensions.X) != ProcessingDimensions.None
						&& (this.TilingDimension & ProcessingDimensions.X) != ProcessingDimensions.None)
					{
						if (lastDimension == ProcessingDimensions.X)
						{
							intermediateData = outputData;
						}

						// x axis processing
						this.RunKernelX(inputData, intermediateData, kernel, new object[] { this.CoordLookupX, this.Filter });
					}
				}
			}
			else
			{
				if ((this.ProcessingDimension & ProcessingDimensions.Y) != ProcessingDimensions.None
					&& (this.TilingDimension & ProcessingDimensions.Y) != ProcessingDimensions.None)
				{
					if (this.Wavelet >= Wavelet.DualTreeComplex10)
					{
						// convert array from complex to real
						this.MakeReal(inputData);
					}

					// y axis filtering
					Image2dData intermediateData = this.UsesCombinedDimensions ? inputData : outputData;
					this.RunKernelY(inputData, intermediateData, kernel, new object[] { this.CoordLookupY, this.Filter });

					inputData = intermediateData;
				}

				if ((this.ProcessingDimension & ProcessingDimensions.X) != ProcessingDimensions.None
					&& (this.TilingDimension & ProcessingDimensions.X) != ProcessingDimensions.None)
				{
					// x axis processing
					this.RunKernelX(inputData, outputData, kernel, new object[] { this.CoordLookupX, this.Filter });
				}

				// Padding tiling copies the current data, which may be the Y result, into the
				// output with zero padding.
				if (this.TilingDimension == ProcessingDimensions.Padding)
				{
					WaveletHelper.ZeroPaddedCopy(inputData, outputData);
				}
			}
		}

		/// <summary>
		/// prepare wavelet filter object
		/// </summary>
		/// <returns>new filter or default filter if filter is not set</returns>
		public object GetFilter()
		{
			// prepare wavelet filter
			object regWavelet = WaveletHelper.GetWaveletFilter(this.Wavelet, this.Level, true);

			// Only Mallat filters are changed here. Stationary filters are upsampled once per
			// level (Level 2 means two upsamplings), while decimated filters below dual-tree get
			// their kernel odd/even sorted. Any other filter is returned as it is.
			MallatFilter mFilter = regWavelet as MallatFilter;
			if (mFilter != null)
			{
				if (this.Stationary)
				{
					for (int n = 0; n < this.Level; n++)
					{
						mFilter.UpsampleFilter(true);
					}
				}
				else if (this.Wavelet < Wavelet.DualTreeComplex10)
				{
					MallatFilter.OddEvenSort(mFilter.Kernel, mFilter.Kernel.Length);
				}
			}

			return regWavelet;
		}

		/// <summary>
		/// calculate the maximum decimatione level possible for the given bounds
		/// </summary>
		/// <param name="bounds">the area to process</param>
		/// <returns>maximum allowed decimation level</returns>
		public int GetMaxDecimationLevel(SubsetBounds bounds)
		{
			// The level starts at Int32.MaxValue so GetBounds2d can lower it to the deepest level
			// the bounds allow.
			int maxLevel = Int32.MaxValue;
			WaveletHelper.GetBounds2d(bounds, Wavelet, ref maxLevel, this.ProcessingDimension, this.Stationary, false);
			return maxLevel;
		}

		/// <summary>
		/// returns the output pixel type
		/// </summary>
		/// <param name="inputPixelType">type of the input image</param>
		/// <returns>output type</returns>
		public PixelType GetOutputPixelType(PixelType inputPixelType)
		{
			return WaveletHelper.GetOutputPixelType(inputPixelType, this.Wavelet, true);
		}

		/// <summary>
		/// get the padding border of this component - this is run outside the tiling engine so a single border is returned
		/// </summary>
		/// <param name="inputBounds">bounds of the input image</param>
		/// <returns>border representing padding</returns>
		public Image3dBorder GetPaddingBorder(SubsetBounds inputBounds)
		{
			Image3dBorder result = Image3dBorder.Empty;
			// Padding is computed only for level 0; deeper levels always get an empty border.
			if (this.Level > 0)
			{
				return result;
			}

			SubsetBounds reconBounds = this.GetBounds(inputBounds);
			int width = inputBounds.SizeX;
			int height = inputBounds.SizeY;

			if (this.Stationary)
			{
				// For example, a height of 512 with AllLevels 4 becomes 128 before AdjustSizes.
				height /= this.AllLevels;
			}

			// adjust to result size
			this.AdjustSizes(ref width, ref height);

			// make sure we are meeting requirements
			int paddingX = Math.Max(0, width - reconBounds.SizeX);
			int paddingY = Math.Max(0, height - reconBounds.SizeY);

			if (paddingX > 0 || paddingY > 0)
			{
				// x, y, z, width, height, depth, border
				result = new Image3dBorder(0, 0, 0, paddingX, paddingY, 0, BorderMode.Repeat);
			}

			return result;
		}

		/// <summary>
		/// adjust the tiling reference to the result size
		/// </summary>
		/// <param name="inputBoundingRectangle">the input bounding rectangle</param>
		/// <param name="outputBoundingRectangle">the output bounding rectangle</param>
		/// <returns>adjusted reference</returns>
		public Int32Rect GetTilingReference(Int32Rect inputBoundingRectangle, Int32Rect outputBoundingRectangle)
		{
			// Padding tiling uses the output rectangle as it is and leaves the coordinate lookups
			// untouched.
			if (this.TilingDimension == ProcessingDimensions.Padding)
			{
				return outputBoundingRectangle;
			}

			// get subset size
			int width = inputBoundingRectangle.Width;
			int height = inputBoundingRectangle.Height;
			if (!this.Stationary)
			{
				// Each processed axis is shifted right by Level, with a minimum of 1. Width 1024
				// at Level 3 gives 128, while width 4 gives 4 >> 3 = 0, which is raised to 1.
				width = (ProcessingDimension & ProcessingDimensions.X) != ProcessingDimensions.None ? Math.Max(1, width >> Level) : width;
				height = (ProcessingDimension & ProcessingDimensions.Y) != ProcessingDimensions.None ? Math.Max(1, height >> Level) : height;
			}
			else
			{
				height /= this.AllLevels;
			}

			// adjust to result size
			Int32Rect tileReference = this.AdjustTileReference(new Int32Rect(0, 0, width, height));
			this.AdjustSizes(ref width, ref height);

			// Both lookups get the same maxSize, the larger of the two adjusted sides.
			int maxSize = Math.Max(width, height);
			this.CoordLookupX = this.GetCoordinateLookup(width, maxSize);
			this.CoordLookupY = this.GetCoordinateLookup(height, maxSize);
			return tileReference;
		}

		#region ImageFilterBase2d members

		/// <summary>
		/// only float and double processing! Check if this primitive supports an input pixel type
		/// </summary>
		/// <param name="pixelType">pixeltype to check</param>
		/// <returns>true if supported</returns>
		public override bool SupportsInputPixelType(PixelType pixelType)
		{
			return (pixelType == PixelType.Gray32Float || pixelType == PixelType.Double);
		}

		/// <summary>
		/// get the border for all 2d operations
		/// </summary>
		/// <returns>input border</returns>
		public override Image2dBorder GetBorder2d()
		{
			return this.PaddingBorder;
		}

		/// <summary>
		/// calculate the bounding rectangle from the what we have here
		/// </summary>
		/// <param name="referenceBounds">the bound of the result TileGeneratingPrimitive</param>
		/// <returns>bounds needed for the processing result = intersect</returns>
		public override SubsetBounds GetBounds(SubsetBounds referenceBounds)
		{
			// Bounds use AllLevels and the true flag, unlike GetMaxDecimationLevel.
			int maxLevel = this.AllLevels;
			return WaveletHelper.GetBounds2d(referenceBounds, Wavelet, ref maxLevel, this.ProcessingDimension, this.Stationary, true);
		}

		#endregion

		#region private helper

		/// <summary>
		/// get 1d filter kernel based on primitive parameters
		/// </summary>
		/// <returns>function pointer</returns>
		private unsafe FilterBase2d.KernelFloatSeparable GetKernelFunction()
		{
			// Non-dual-tree wavelets use the stationary or the decimated Mallat kernel. Dual-tree
			// uses the Mallat dual-tree kernel only for an Antonini filter at Level 0, and the
			// QShift kernel otherwise.
			if (this.Wavelet < Wavelet.DualTreeComplex10)
			{
				return this.Stationary ? new FilterBase2d.KernelFloatSeparable(WaveletHelper.MallatReconstructionStationary) : new FilterBase2d.KernelFloatSeparable(WaveletHelper.MallatReconstruction);
			}
			else
			{
				return (this.Filter is AntoniniFilter && this.Level == 0) ? new FilterBase2d.KernelFloatSeparable(WaveletHelper.MallatReconstructionDualTree) : new FilterBase2d.KernelFloatSeparable(WaveletHelper.DualTreeQShiftReconstruction);
			}
		}

		/// <summary>
		/// adjust the tiling reference rectangle - only when tiling the y-axis we need to clip the reference 
		/// otherwise we are having an overlap because of the tiling structure of the output
		/// </summary>
		/// <param name="rect">reference rect to adjust</param>
		/// <returns>adjusted reference rect</returns>
		private Int32Rect AdjustTileReference(Int32Rect rect)
		{
			Int32Rect result = rect;
			//adjust region to result
			if (this.Stationary && this.TilingDimension == ProcessingDimensions.X && this.ProcessingDimension == ProcessingDimensions.Combined)
			{
				result.Height /= 2;
			}
			return result;
		}

		/// <summary>
		/// adjust the sizes to result depending on wavelet, level and stationary
		/// </summary>
		/// <param name="width">in parameter abolute size, out parameter adjusted</param>
		/// <param name="height">in parameter abolute size, out parameter adjusted</param>
		private void AdjustSizes(ref int width, ref int height)
		{
			// Stationary runs halve only the processed axes, and decimated non-dual-tree runs
			// halve both. Dual-tree then halves the height at Level 0 and doubles the width above
			// it. For example, a non-stationary dual-tree 64x64 at Level 1 gives 128x64, and
			// non-dual-tree gives 32x32.
			bool isDT = this.Wavelet >= Wavelet.DualTreeComplex10;

			if (this.Stationary)
			{
				if ((this.ProcessingDimension & ProcessingDimensions.X) != ProcessingDimensions.None)
				{
					width /= 2;
				}
				if ((this.ProcessingDimension & ProcessingDimensions.Y) != ProcessingDimensions.None)
				{
					height /= 2;
				}
			}
			else if (!isDT)
			{
				width /= 2;
				height /= 2;
			}

			if (isDT && this.Level == 0)
			{
				height /= 2;       // filter is being applied twice
			}
			if (isDT && this.Level > 0)
			{
				width *= 2;        // store upper and lower result
			}
		}

		/// <summary>
		/// create a lookup array and adjust settings based on parameters
		/// </summary>
		/// <param name="size">length of current reconstructed axis</param>
		/// <param name="maxSize">maximum length of all axes</param>		
		/// <returns>coordinate lookup</returns>
		private CoordinateLookup GetCoordinateLookup(int size, int maxSize)
		{
			//  Deal with Dual Tree (complex) filters here
			bool isDT = this.Wavelet >= Wavelet.DualTreeComplex10;

			// prepare wavelet filter
			object regWavelet = WaveletHelper.GetWaveletFilter(this.Wavelet, this.Level, true);

			// These are the defaults when the filter is neither Mallat nor Antonini: no kernel
			// offset, mirrored borders and full-array indexing.
			int kernelOffset = 0;
			BorderMode borderStyle = BorderMode.Reflect;
			WaveletHelper.IndexMode indexMode = WaveletHelper.IndexMode.FullArray;

			if (regWavelet is MallatFilter)
			{
				MallatFilter mFilter = regWavelet as MallatFilter;

				// next stationary level
				if (this.Stationary)
				{
					// Upsampling here matches GetFilter, so the kernel length used for the offset
					// matches the kernel that is actually run.
					for (int n = 0; n < this.Level; n++)
					{
						mFilter.UpsampleFilter(true);
					}
				}

				if (isDT)
				{
					// Dual-tree uses gapped, deinterlaced indexing above Level 0, constant
					// borders, and halved sizes. Its offset is a quarter of the kernel length: a
					// length of 20 gives an offset of 5, where non-dual-tree would give 10.
					indexMode = (this.Level > 0) ? WaveletHelper.IndexMode.GappedAndDeinterlaced : WaveletHelper.IndexMode.FullArray;
					borderStyle = BorderMode.Repeat;
					size >>= 1;
					maxSize >>= 1;
					kernelOffset = mFilter.Kernel.Length >> 2;
				}
				else
				{
					kernelOffset = mFilter.Kernel.Length >> 1;
				}
			}

			if (regWavelet is AntoniniFilter)
			{
				AntoniniFilter af = regWavelet as AntoniniFilter;
				// For Antonini filters the offset is the larger of the two kernel sizes, with
				// constant borders.
				kernelOffset = Math.Max(af.KSizeH, af.KSizeL);
				borderStyle = BorderMode.Repeat;
			}

			// calculate lookup array - since we have the max dimension as maxsize we are only interested in every second index 
			// (in case of dual tree) because we are transforming towards the center later on
			return WaveletHelper.GenerateIndizes(kernelOffset, size, maxSize, borderStyle, indexMode);
		}

		#endregion
	}
}

/*
 * Performs one level of a 3D wavelet decomposition on a block, extending the 2D scheme with a
 * third axis whose size is read through ThirdDimension. GetTilingReference must run before
 * Execute: it derives the output block size, adjusts it in AdjustSizes and builds CoordLookupX,
 * CoordLookupY and CoordLookupZ. ExecuteOnData then passes these, with Filter, to the kernel from
 * GetKernelFunction, chaining the X, Y and Z passes in place on the output. GetPaddingBorder
 * computes level-0 padding on all three axes, which Execute applies once and then clears. Wavelets
 * from DualTreeComplex10 upward are treated as dual tree, and a null Filter then selects a split-sample
 * kernel.
 */
using System;
using System.ComponentModel;
using Windows = System.Windows;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Ipp;
using Zenlelio.Micro.Processing.Numerics;
using Precision = System.Double;
using Zenlelio.Micro.Processing.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    [PrimitiveInfo("db7a0c0e-c713-437b-b314-390b4887966b", Name = "WaveletDecomposition", Caption = "Wavelet Decomposition", Description = "Allows decomposition of the image using wavelet filter banks with downsampling or with upsampling.")]
    [OutputPixelType(Type = OutputPixelTypes.SameAsInput)]       
    [PrimitiveDocumentation(Topics = "MR3d_WaveletDecomposition", Uri = "/Primitives/MR3d_WaveletDecomposition.htm")]
    public partial class WaveletDecomposition3d : FilterBase3d
	{
		/// <summary>
		/// ProcessingDimension chooses the transformed axes, and ExecuteOnData combines it with
		/// TilingDimension to choose the passes.
		/// </summary>
		public ProcessingDimensions ProcessingDimension { get; set; }
		public ProcessingDimensions TilingDimension { get; set; }
        
		public CoordinateLookup CoordLookupX { get; set; }		
		public CoordinateLookup CoordLookupY { get; set; }		
		/// <summary>
		/// Built by GetTilingReference for the third axis and used by every pass along depth.
		/// </summary>
		public CoordinateLookup CoordLookupZ { get; set; }
        public Image3dBorder PaddingBorder { get; set; }
		
		public BlockContext BlockContext { get; set; }
		public Wavelet Wavelet { get; set; }
        /// <summary>
        /// Selects which SubsetBounds size is used for the third axis and is also passed to
        /// GetBounds3d.
        /// </summary>
        public ImageDimension ThirdDimension { get; set; }
        
        /// <summary>
        /// Passed unchanged to each kernel; a null value switches dual-tree wavelets to the
        /// split-sample kernel.
        /// </summary>
        public Object Filter { get; set; }
        public Int32 AllLevels { get; set; }
        public Int32 Level { get; set; }
        public Boolean Stationary { get; set; }

        public override void Execute()
        {
            // Padding is applied once and then cleared, so GetBorder3d reports an empty border
            // afterwards.
            Input.InflateSize(PaddingBorder);
            PaddingBorder = Image3dBorder.Empty;

            using (var lck = new ImageDataLock(Input, Output))
                ExecuteOnData(Input.Data, Output.Data);
		}

        public virtual void ExecuteOnData(Image3dData inputData, Image3dData outputData)
		{
            KernelFloatSeparable kernel = GetKernelFunction();

            // With all three axes the X pass writes outputData, then the Y and Z passes transform
            // it in place in that order; this class has no MakeComplex step.
            if (ProcessingDimension == (ProcessingDimensions.XY | ProcessingDimensions.Z) && TilingDimension == (ProcessingDimensions.XY | ProcessingDimensions.Z))
            {
                RunKernelX(inputData, outputData, kernel, new Object[] { CoordLookupX, Filter });
                RunKernelY(outputData, outputData, kernel, new Object[] { CoordLookupY, Filter });
                RunKernelZ(outputData, outputData, kernel, new Object[] { CoordLookupZ, Filter });
            }
            else if ((ProcessingDimension == (ProcessingDimensions.XY | ProcessingDimensions.Z) || ProcessingDimension == (ProcessingDimensions.Y | ProcessingDimensions.Z))
                     && TilingDimension == (ProcessingDimensions.Y | ProcessingDimensions.Z))
            {
                // When tiling is exactly Y plus depth, only Y and Z run, even if
                // ProcessingDimension also includes X.
                RunKernelY(inputData, outputData, kernel, new Object[] { CoordLookupY, Filter });
                RunKernelZ(outputData, outputData, kernel, new Object[] { CoordLookupZ, Filter });
            }
            else if (ProcessingDimension == (ProcessingDimensions.X | ProcessingDimensions.Z) && TilingDimension == (ProcessingDimensions.X | ProcessingDimensions.Z))
            {
                // X plus depth runs the X pass and then the Z pass in place; single-axis cases
                // fall through to the branches below.
                RunKernelX(inputData, outputData, kernel, new Object[] { CoordLookupX, Filter });
                RunKernelZ(outputData, outputData, kernel, new Object[] { CoordLookupZ, Filter });
            }
            else if ((((int)ProcessingDimension & (int)ProcessingDimensions.X) != 0) && (((int)TilingDimension & (int)ProcessingDimensions.X) != 0))
                RunKernelX(inputData, outputData, kernel, new Object[] { CoordLookupX, Filter });
            else if ((((int)ProcessingDimension & (int)ProcessingDimensions.Y) != 0) && (((int)TilingDimension & (int)ProcessingDimensions.Y) != 0))
                RunKernelY(inputData, outputData, kernel, new Object[] { CoordLookupY, Filter });
            else if ((((int)ProcessingDimension & (int)ProcessingDimensions.Z) != 0) && (((int)TilingDimension & (int)ProcessingDimensions.Z) != 0))
                RunKernelZ(inputData, outputData, kernel, new Object[] { CoordLookupZ, Filter });
            else
                WaveletHelper.ZeroPaddedCopy(inputData, outputData);
		}        

        public Object GetFilter()
        {
            object filter = WaveletHelper.GetWaveletFilter(Wavelet, Level, false);

            MallatFilter mallat = filter as MallatFilter;
            // Stationary Mallat kernels are upsampled once per level, as in GetCoordinateLookup,
            // so the kernel and its index reach agree.
            if (Stationary && mallat != null)
            {                
                for (int i = 0; i < Level; ++i)
                    mallat.UpsampleFilter(false);
            }

            return filter;
        }

        public Int32 GetMaxDecimationLevel(SubsetBounds bounds)
        {
            int maxLevel = Int32.MaxValue;
            // The helper lowers maxLevel from Int32.MaxValue through the ref argument, taking
            // ThirdDimension into account, and its final value is returned.
            WaveletHelper.GetBounds3d(bounds, Wavelet, ref maxLevel, ProcessingDimension, Stationary, false, ThirdDimension);

            return maxLevel;
        }

        public PixelType GetOutputPixelType(PixelType inputPixelType)
        {
            return WaveletHelper.GetOutputPixelType(inputPixelType, Wavelet, false);
        }

        public Image3dBorder GetPaddingBorder(SubsetBounds inputBounds)
        {
            Image3dBorder padBorder = Image3dBorder.Empty;

            // Only level 0 pads; deeper levels always get an empty border.
            if (Level > 0)
                return padBorder;

            // In the case downsampling real biorthogonal wavelet transformation, we have h different lengths of h and l. 
            // However, the outputBounds are computed based on filter of length h which is in general larger than the computed bounds
            // based on filter l. Thus, we need to pad the data. 
            // Padding size cannot be computed directly by, e.g., 
            //      outputBounds.SizeX - inputBounds.SizeX
            // since right border depends on SubsetBounds.Start parameter
            bool biorthogonal = ((ProcessingDimension & ProcessingDimensions.X) == 0) && (Wavelet >= Wavelet.DualTreeComplex10);
            SubsetBounds outputBounds = GetBounds(inputBounds);
            Int32 width = outputBounds.SizeX * (biorthogonal ? 2 : 1);
            Int32 height = outputBounds.SizeY;
            // The third size is read through ThirdDimension; like the height, AdjustSizes halves
            // it for stationary or level-0 dual-tree cases, so 64 slices become 32.
            Int32 depth = outputBounds.GetSize(ThirdDimension);
            if (Stationary)
                height /= AllLevels;
            AdjustSizes(ref width, ref height, ref depth);

            // Each gap is clamped to zero, so padding only extends to the right, the bottom and
            // the far end of the third axis, in symmetric mode.
            Int32 right = Math.Max(0, width - inputBounds.SizeX);
            Int32 bottom = Math.Max(0, height - inputBounds.SizeY);
            Int32 third = Math.Max(0, depth - inputBounds.GetSize(ThirdDimension));
            if (right > 0 || bottom > 0 || third > 0)
                padBorder = new Image3dBorder(0, 0, 0, right, bottom, third, BorderMode.Reflect);                
            
            return padBorder;
        }

        public Int32Box GetTilingReference(Int32Box inputBoundingBox, Int32Box outputBoundingBox)
        {
            // With no tiling dimension the box is returned unchanged and the three lookup tables
            // keep their previous contents.
            if (TilingDimension == ProcessingDimensions.None)
                return outputBoundingBox;

            Int32 outputWidth = outputBoundingBox.Width;
            Int32 outputHeight = outputBoundingBox.Height;
            Int32 outputDepth = outputBoundingBox.Depth;

            // Stationary coding: Specified input always results in maximum level output
            // We don't want to code zero rows
            // Upsampling is always complex stationary, again, we don't want to code zero rows 
            // and we don't need to care for the length of the filter
            // Be aware that output tiles may be zero padded to avoid horizontal and vertical seams
            if (!Stationary)
            {
                // Downsampling 
                outputWidth = ((ProcessingDimension & ProcessingDimensions.X) != 0) ? Math.Max(1, outputWidth >> Level) : outputWidth;
                outputHeight = ((ProcessingDimension & ProcessingDimensions.Y) != 0) ? Math.Max(1, outputHeight >> Level) : outputHeight;
                // Decimated output halves every processed axis, depth included, Level times and
                // clamps to 1, e.g. 32 slices at level 3 give 4; stationary output splits only the
                // height among AllLevels and leaves depth as is.
                outputDepth = ((ProcessingDimension & ProcessingDimensions.Z) != 0) ? Math.Max(1, outputDepth >> Level) : outputDepth;
            }
            else
                outputHeight /= AllLevels;

            // The reference is taken before AdjustSizes, so callers see the unadjusted block size
            // while the lookups use the adjusted sizes.
            Int32Box outputReference = new Int32Box(0, 0, 0, outputWidth, outputHeight, outputDepth);
            AdjustSizes(ref outputWidth, ref outputHeight, ref outputDepth);

            // All three tables share the largest adjusted extent as their common maximum.
            Int32 maximalSize = Math.Max(Math.Max(outputWidth, outputHeight), outputDepth);
            CoordLookupX = GetCoordinateLookup(outputWidth, maximalSize);
            CoordLookupY = GetCoordinateLookup(outputHeight, maximalSize);
            CoordLookupZ = GetCoordinateLookup(outputDepth, maximalSize);

            return outputReference;
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return (pixelType == PixelType.Gray32Float || pixelType == PixelType.Gray16);
        }

        public override Image3dBorder GetBorder3d()
        {
            return PaddingBorder;
        }

        public override SubsetBounds GetBounds(SubsetBounds referenceBounds)
        {
            int maximumLevel = AllLevels;
            return WaveletHelper.GetBounds3d(referenceBounds, Wavelet, ref maximumLevel, ProcessingDimension, Stationary, false, ThirdDimension);
        }

        private unsafe KernelFloatSeparable GetKernelFunction()
        {
            KernelFloatSeparable kernelFunction;
            // Mallat wavelets choose the stationary or decimating kernel; dual-tree wavelets use
            // the split-sample kernel when Filter is null, the Mallat dual-tree kernel for an
            // AntoniniFilter at level 0, and the Q-shift kernel otherwise.
            if (Wavelet < Wavelet.DualTreeComplex10)
            {
                if (Stationary)
                    kernelFunction = new KernelFloatSeparable(WaveletHelper.MallatDecompositionStationary);
                else
                    kernelFunction = new KernelFloatSeparable(WaveletHelper.MallatDecomposition);
            }            
            else if (Filter == null)
                kernelFunction = new KernelFloatSeparable(WaveletHelper.DualTreeSplitSampleDecomposition);
            else     // Antonini filters optionally with split sample of the first level     
            {
                kernelFunction = Filter is AntoniniFilter && Level == 0 ? new KernelFloatSeparable(WaveletHelper.MallatDecompositionDualTree) :
                                                                          new KernelFloatSeparable(WaveletHelper.DualTreeQShiftDecomposition); 
            }

            return kernelFunction;
        }

        // Depending on wavelet, adjust size to double/half tile size
        private void AdjustSizes(ref int width, ref int height, ref int depth)
        {
            // Depth follows the height rule: stationary or level-0 dual-tree halves it, and only
            // dual-tree above level 0 doubles the width. A 128×128×64 dual-tree block at level 0
            // becomes 128×64×32.
            bool dualTree = Wavelet >= Wavelet.DualTreeComplex10;

            if (Stationary || (dualTree && Level == 0))
            {
                if (!dualTree)
                    width /= 2;

                height /= 2;
                depth /= 2;
            }

            if (dualTree && Level > 0)
                width *= 2;
        }

        private CoordinateLookup GetCoordinateLookup(Int32 size, Int32 maxSize)
        {
            bool biorthogonal = Wavelet >= Wavelet.DualTreeComplex10;
            // The filter is fetched from WaveletHelper for the current level rather than read from
            // Filter, and stationary Mallat kernels are upsampled as in GetFilter.
            object filter = WaveletHelper.GetWaveletFilter(Wavelet, Level, false);
            Int32 halfKernelSize = 0;
            // These defaults apply when the filter is neither Mallat nor Antonini: zero reach,
            // Wrap borders and a full array.
            BorderMode borderMode = BorderMode.Periodic;
            WaveletHelper.IndexMode indexMode = WaveletHelper.IndexMode.FullArray;

            if (filter is MallatFilter)
            {
                MallatFilter mallat = filter as MallatFilter;
                if (Stationary)
                {                    
                    for (int i = 0; i < Level; ++i)
                        mallat.UpsampleFilter(false);
                }

                if (biorthogonal)
                {
                    // Dual-tree Mallat filters get a quarter-size index table with mirrored
                    // borders.
                    indexMode = WaveletHelper.IndexMode.QuarterArray;
                    borderMode = BorderMode.Reflect;
                }

                // The reach is half the kernel length, e.g. an 8-tap kernel gives 4.
                halfKernelSize = mallat.Kernel.Length >> 1;
            }
            if (filter is AntoniniFilter)
            {
                AntoniniFilter antonini = filter as AntoniniFilter;
                // The larger of the two Antonini lengths sets the reach, always with mirrored
                // borders.
                halfKernelSize = Math.Max(antonini.KSizeH, antonini.KSizeL);
                borderMode = BorderMode.Reflect;
            }

            return WaveletHelper.GenerateIndizes(halfKernelSize, size, maxSize, borderMode, indexMode);
        }
    }
}

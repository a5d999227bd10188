/*
 * Performs one level of a 2D wavelet decomposition on a tile, using Mallat filter banks or, for
 * wavelets from DualTreeComplex10 upward, dual-tree filters, either decimated or stationary.
 * GetTilingReference computes the output tile size, adjusts it for the wavelet kind through
 * AdjustSizes and builds CoordLookupX and CoordLookupY. ExecuteOnData later passes these, with
 * Filter, to the kernel chosen by GetKernelFunction, so the tiling call must come first.
 * GetPaddingBorder sizes the level-0 padding that Execute applies once and then clears. GetFilter
 * and GetCoordinateLookup both derive the filter from Wavelet and Level and upsample stationary
 * Mallat kernels the same way, keeping the kernel and its index reach in step.
 */
using System;
using System.ComponentModel;
using Windows = System.Windows;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Ipp;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    [PrimitiveInfo("6f808d80-bf37-442f-ade8-bbc3855cac43", Name = "WaveletDecomposition", Caption = "Perform Wavelet Decomposition", Description = "Allows decomposition of the image using wavelet filter banks with downsampling or with upsampling.")]
    [OutputPixelType(Type = OutputPixelTypes.SameAsInput)]
    [PrimitiveDocumentation(Topics="MR2d_WaveletDecomposition", Uri="/Primitives/MR2d_WaveletDecomposition.htm")]
    public partial class WaveletDecomposition2d : FilterBase2d
	{
		/// <summary>
		/// ProcessingDimension chooses which axes are transformed and TilingDimension which axes
		/// the tile is split along; a pass runs only on an axis present in both.
		/// </summary>
		public ProcessingDimensions ProcessingDimension { get; set; }
		public ProcessingDimensions TilingDimension { get; set; }		
		
		public CoordinateLookup CoordLookupX { get; set; }
		public CoordinateLookup CoordLookupY { get; set; }
        public Image2dBorder PaddingBorder { get; set; }
		
		public TileContext TileContext { get; set; }
		public Wavelet Wavelet { get; set; }
		/// <summary>
		/// Supplied by the caller and passed unchanged to each kernel; GetKernelFunction also
		/// checks whether it is an AntoniniFilter.
		/// </summary>
		public object Filter { get; set; }
        public Int32 AllLevels { get; set; }
        public Int32 Level { get; set; }		
		public Boolean Stationary { get; set; }

        public override void Execute()
		{			
            // Padding is applied once and then cleared, so GetBorder2d reports an empty border
            // afterwards.
            Input.InflateSize(PaddingBorder);
            PaddingBorder = Image2dBorder.Empty;

            using (var lck = new ImageDataLock(Input, Output))
                ExecuteOnData(Input.Data, Output.Data);
		}

        public virtual void ExecuteOnData(Image2dData inputData, Image2dData outputData)
		{
            KernelFloatSeparable kernel = GetKernelFunction();

            // In the full XY case the X pass writes outputData and the Y pass then transforms
            // outputData in place; dual-tree results are then converted by MakeComplex.
            if ((ProcessingDimension & ProcessingDimensions.XY) == ProcessingDimensions.XY && TilingDimension == ProcessingDimensions.XY)
            {
                RunKernelX(inputData, outputData, kernel, new Object[] { CoordLookupX, Filter });
                RunKernelY(outputData, outputData, kernel, new Object[] { CoordLookupY, Filter });
                if (Wavelet >= Wavelet.DualTreeComplex10)
                    MakeComplex(outputData);
            }
            else if ((((int)ProcessingDimension & (int)ProcessingDimensions.X) != 0) && (((int)TilingDimension & (int)ProcessingDimensions.X) != 0))
                RunKernelX(inputData, outputData, kernel, new Object[] { CoordLookupX, Filter });
            else if ((((int)ProcessingDimension & (int)ProcessingDimensions.Y) != 0) && (((int)TilingDimension & (int)ProcessingDimensions.Y) != 0))
            {
                // In the Y-only case dual-tree results also go through MakeComplex, which the
                // X-only branch above does not call.
                RunKernelY(inputData, outputData, kernel, new Object[] { CoordLookupY, Filter });
                if (Wavelet >= Wavelet.DualTreeComplex10)
                    MakeComplex(outputData);
            }
            else
                WaveletHelper.ZeroPaddedCopy(inputData, outputData);
		}        

        public Object GetFilter()
        {
            object filter = WaveletHelper.GetWaveletFilter(Wavelet, Level, false);

            MallatFilter mallat = filter as MallatFilter;
            // Stationary Mallat kernels are upsampled once per level, e.g. three times at level 3;
            // GetCoordinateLookup repeats this so the index reach matches the upsampled kernel.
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
            // The helper lowers maxLevel from Int32.MaxValue through the ref argument, and its
            // final value is returned.
            WaveletHelper.GetBounds2d(bounds, Wavelet, ref maxLevel, ProcessingDimension, Stationary, false);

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
            // Width is doubled in the biorthogonal case and height is split among AllLevels for
            // stationary output, then AdjustSizes applies the same halving or doubling used for
            // tiling; stationary Mallat with 1024 output rows and 4 levels gives 256, halved to
            // 128.
            Int32 width = outputBounds.SizeX * (biorthogonal ? 2 : 1);
            Int32 height = outputBounds.SizeY;
            if (Stationary)
                height /= AllLevels;
            AdjustSizes(ref width, ref height);

            // Negative gaps are clamped to zero, so padding only extends to the right and bottom,
            // in symmetric mode.
            Int32 right = Math.Max(0, width - inputBounds.SizeX);
            Int32 bottom = Math.Max(0, height - inputBounds.SizeY);
            if (right > 0 || bottom > 0)
                padBorder = new Image3dBorder(0, 0, 0, right, bottom, 0, BorderMode.Reflect);                
            
            return padBorder;
        }

        public System.Windows.Int32Rect GetTilingReference(System.Windows.Int32Rect inputBoundingRectangle, System.Windows.Int32Rect outputBoundingRectangle)
        {
            // With no tiling dimension the rectangle is returned unchanged and the lookup tables
            // keep whatever they held before.
            if (TilingDimension == ProcessingDimensions.None)
                return outputBoundingRectangle;

            Int32 outputWidth = outputBoundingRectangle.Width;
            Int32 outputHeight = outputBoundingRectangle.Height;
            
            // Stationary coding: Specified input always results in maximum level output
            // We don't want to code zero rows
            // Upsampling is always complex stationary, again, we don't want to code zero rows 
            // and we don't need to care for the length of the filter
            // Be aware that output tiles may be zero padded to avoid horizontal and vertical seams
            if (!Stationary)
            {
                // Downsampling 
                outputWidth = ((ProcessingDimension & ProcessingDimensions.X) != 0) ? Math.Max(1, outputWidth >> Level) : outputWidth;
                // Decimated output halves every processed axis Level times, clamped to 1, e.g. 512
                // columns at level 2 give 128; stationary output instead splits only the height
                // among AllLevels.
                outputHeight = ((ProcessingDimension & ProcessingDimensions.Y) != 0) ? Math.Max(1, outputHeight >> Level) : outputHeight;
            }
            else
                outputHeight /= AllLevels;

            // The reference is taken before AdjustSizes, so it reports the unadjusted tile size
            // while the lookup tables are built for the adjusted one.
            System.Windows.Int32Rect outputReference = new System.Windows.Int32Rect(0, 0, outputWidth, outputHeight);
            AdjustSizes(ref outputWidth, ref outputHeight);

            // Both tables share the larger adjusted size as their maximum.
            CoordLookupX = GetCoordinateLookup(outputWidth, Math.Max(outputWidth, outputHeight));
            CoordLookupY = GetCoordinateLookup(outputHeight, Math.Max(outputWidth, outputHeight));

            return outputReference;
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return (pixelType == PixelType.Gray32Float || pixelType == PixelType.Gray16);
        }

        public override Image2dBorder GetBorder2d()
        {
            return PaddingBorder;
        }

        public override SubsetBounds GetBounds(SubsetBounds referenceBounds)
        {
            int maximumLevel = AllLevels;
            return WaveletHelper.GetBounds2d(referenceBounds, Wavelet, ref maximumLevel, ProcessingDimension, Stationary, false);
        }

        private unsafe KernelFloatSeparable GetKernelFunction()
        {
            KernelFloatSeparable kernelFunction;
            // Mallat wavelets choose between the stationary and the decimating kernel; dual-tree
            // wavelets use the Mallat dual-tree kernel only for an AntoniniFilter at level 0, and
            // the Q-shift kernel otherwise.
            if (Wavelet < Wavelet.DualTreeComplex10)
            {
                if (Stationary)
                    kernelFunction = new KernelFloatSeparable(WaveletHelper.MallatDecompositionStationary);
                else
                    kernelFunction = new KernelFloatSeparable(WaveletHelper.MallatDecomposition);
            }                       
            else
            {
                kernelFunction = Filter is AntoniniFilter && Level == 0 ? new KernelFloatSeparable(WaveletHelper.MallatDecompositionDualTree) :
                                                                          new KernelFloatSeparable(WaveletHelper.DualTreeQShiftDecomposition); 
            }

            return kernelFunction;
        }

        // Depending on wavelet, adjust size to double/half tile size
        private void AdjustSizes(ref int width, ref int height)
        {
            // Stationary Mallat halves width and height; dual-tree at level 0 halves only the
            // height; dual-tree above level 0 doubles the width and, when stationary, also halves
            // the height. A decimated 256×256 dual-tree tile at level 1 becomes 512×256.
            bool dualTree = Wavelet >= Wavelet.DualTreeComplex10;

            if (Stationary || (dualTree && Level == 0))
            {
                if (!dualTree)
                    width /= 2;

                height /= 2;
            }

            if (dualTree && Level > 0)
                width *= 2;
        }

        private CoordinateLookup GetCoordinateLookup(Int32 size, Int32 maxSize)
        {
            bool biorthogonal = Wavelet >= Wavelet.DualTreeComplex10;
            // The filter is fetched from WaveletHelper for the current level rather than read from
            // Filter, so the table follows Wavelet and Level even if Filter was set differently.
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
                // Antonini filters carry two lengths, so the larger one sets the reach, always
                // with mirrored borders.
                halfKernelSize = Math.Max(antonini.KSizeH, antonini.KSizeL);
                borderMode = BorderMode.Reflect;
            }

            return WaveletHelper.GenerateIndizes(halfKernelSize, size, maxSize, borderMode, indexMode);
        }        
    }
}

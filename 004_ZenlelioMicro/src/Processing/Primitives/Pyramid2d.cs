/*
 * Builds one level of a 2D image pyramid on a float tile. It either runs separable pyramid kernels
 * along the tiled axes or, for GaussianIir (plain downsampling), applies a Gaussian blur followed by a
 * factor-two nearest-neighbour scaling. GetTilingReference must run before Execute, because it
 * computes the output tile size and fills CoordLookupX and CoordLookupY, which ExecuteOnData hands
 * to the kernels together with Filter. GetPaddingBorder and GetBounds size the level-0 padding,
 * and Execute applies PaddingBorder once before clearing it. Level, AllLevels and Sigma together
 * shape the decimation filter returned by GetFilter.
 */
using System;
using Windows = System.Windows;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Ipp;
using Zenlelio.Micro.Processing.Numerics;

namespace Zenlelio.Micro.Processing.Primitives
{
    [PrimitiveInfo("5b4b5ade-238a-42bc-b126-0fcc7e1ff8bd", Name="Pyramid", Caption="Create Pyramid", Description="Allows decomposition of the image using pyramid filter banks with downsampling.")]
    [OutputPixelType(Type=OutputPixelTypes.SameAsInput)]
    [PrimitiveDocumentation(Topics="MR2d_Pyramid", Uri="/Primitives/MR2d_Pyramid.htm")]
    public class Pyramid2d : FilterBase2d
	{
		[FunctionParameter(ParameterSetName = "Dimension", ShowInUI = true, Order = 4), ParameterInfo(groupName = null, helpLine = "<p align=\"justify\">The dimension of tiling, which have to correspond to the length of the structures within the specified kernel function.</p>")]
		public ProcessingDimensions TilingDimension { get; set; }
		/// <summary>
		/// Filled by GetTilingReference and passed to the X kernel pass; it is not built when
		/// DecimationFilter is GaussianIir (Gaussian blur and downsampling).
		/// </summary>
		public CoordinateLookup CoordLookupX { get; set; }
		public CoordinateLookup CoordLookupY { get; set; }
        /// <summary>
        /// Applied and then reset to empty by Execute; GetBorder2d reports its current value.
        /// </summary>
        public Image2dBorder PaddingBorder { get; set; }

		/// <summary>
		/// Passed unchanged to each kernel as the second argument; nothing in this class assigns
		/// it.
		/// </summary>
		public object Filter { get; set; }
        public Int32 Level { get; set; }
        public Int32 AllLevels { get; set; }
		
        [FunctionParameter(ParameterSetName = "LevelAdaptive", ShowInUI = true, Order = 4), ParameterInfo(helpLine = "<p align=\"justify\">Standard deviation for the Gaussian decomposion filter.</p>")]
		public Double Sigma { get; set; }

        [FunctionParameter(ParameterSetName = "Dimension", ShowInUI = true, Order = 5), ParameterInfo(helpLine = "<p align=\"justify\">...</p>")]
        public Boolean PadPow2 { get; set; }

		[FunctionParameter(ParameterSetName = "DecimationFilter", ShowInUI = true, Order = 6), ParameterInfo(groupName = "Filter", helpLine = "<p align=\"justify\">Select the filter bank of low-pass and high-pass filters.</p>")]
		public DecimationFilter DecimationFilter { get; set; }

		public override void Execute()
		{			
            // Padding is applied first and the border cleared right after, so GetBorder2d returns
            // an empty border after execution and a second Execute does not pad again.
            Input.InflateSize(PaddingBorder);
            PaddingBorder = Image2dBorder.Empty;

            if (DecimationFilter != DecimationFilter.GaussianIir)
            {
                using (var lck = new ImageDataLock(Input, Output))
                    ExecuteOnData(Input.Data, Output.Data);
            }
            else
            {
                // The blur runs in place on Input before decimating, so the nearest-neighbour
                // scaling below samples smoothed pixels.
                Gauss2d gauss = new Gauss2d(true);
                gauss.Dimension = TilingDimension;
                gauss.SigmaX = Sigma;
                gauss.SigmaY = Sigma;
                gauss.ExecuteSite = ExecuteSite;
                gauss.Execute(Input, Input);
                // ExecuteSite is cleared afterwards so the helper filter keeps no reference to it.
                gauss.ExecuteSite = null;

                Affine2d affine = new Affine2d();
                affine.Interpolation = Interpolation.NearestNeighbour; // Avoid interpolation artifacts
                // Scale factors of 2 are written only for tiled axes; for XY the Y translation
                // entry is also set to minus the input height.
                Matrix mat = new Matrix(3, 4, true);
                if ((TilingDimension & ProcessingDimensions.X) != 0)
                    mat[0, 0] = 2;
                if ((TilingDimension & ProcessingDimensions.Y) != 0)
                    mat[1, 1] = 2;
                if (TilingDimension == ProcessingDimensions.XY)
                    mat[1, 3] = -Input.Height;

                affine.Matrix = mat;
                affine.ExecuteSite = ExecuteSite;
                affine.Execute(Input, Output);
                affine.ExecuteSite = null;
            }            
		}

        public virtual unsafe void ExecuteOnData(Image2dData inputData, Image2dData outputData)
		{
            if (DecimationFilter == DecimationFilter.GaussianIir)
                throw new NotSupportedException();

            PixelType pixeltype = inputData.PixelType;

            // Non-float input returns without writing the output; SupportsInputPixelType admits
            // only Float.
            if (pixeltype != PixelType.Gray32Float)
                return;

            if (TilingDimension == ProcessingDimensions.XY)
            {
                // The X pass writes outputData, then the Y pass reads and writes outputData in
                // place, so the order matters; only this combined case uses the shifted kernel for
                // Y.
                RunKernelX(inputData, outputData, new KernelFloatSeparable(MultiResolutionHelper.PyramidKernel), new Object[] { CoordLookupX, Filter });
                RunKernelY(outputData, outputData, new KernelFloatSeparable(MultiResolutionHelper.PyramidKernelShift), new Object[] { CoordLookupY, Filter });
            }
            else if (TilingDimension == ProcessingDimensions.X)
            {
                RunKernelX(inputData, outputData, new KernelFloatSeparable(MultiResolutionHelper.PyramidKernel), new Object[] { CoordLookupX, Filter });
            }
            else if (TilingDimension == ProcessingDimensions.Y)
            {
                RunKernelY(inputData, outputData, new KernelFloatSeparable(MultiResolutionHelper.PyramidKernel), new Object[] { CoordLookupY, Filter });
            }
		}

        public Object GetFilter()
        {
            double sigma = Sigma;
            if (DecimationFilter == DecimationFilter.LevelAdaptiveGaussian)
                sigma = Math.Max(0.7, Sigma * (Level + 1) / AllLevels);

            return MultiResolutionHelper.GetPyramidFilter(DecimationFilter, sigma);
        }

        public Int32 GetMaxDecimationLevel(SubsetBounds bounds)
        {
            // Starting at Int32.MaxValue lets the helper lower the limit through the ref argument,
            // and whatever value it leaves is the result.
            int maxLevel = Int32.MaxValue;
            MultiResolutionHelper.GetBounds2d(bounds, ref maxLevel, PadPow2);

            return maxLevel;
        }

        public Image3dBorder GetPaddingBorder(SubsetBounds inputBounds)
        {
            Image3dBorder padBorder = Image3dBorder.Empty;

            // Only level 0 ever pads; every deeper level gets an empty border.
            if (Level > 0)
                return padBorder;

            SubsetBounds outputBounds = GetBounds(inputBounds);

            // The padding covers the gap between the level-aligned bounds and the input, e.g. 500
            // input columns against 512 output columns give a 12-pixel symmetric right border; a
            // border is built only if either gap is positive.
            Int32 borderRight = outputBounds.SizeX - inputBounds.SizeX;
            Int32 borderBottom = outputBounds.SizeY - inputBounds.SizeY;

            if (borderRight > 0 || borderBottom > 0)
                padBorder = new Image3dBorder(0, 0, 0, borderRight, borderBottom, 0, BorderMode.Reflect);

            return padBorder;
        }

        public System.Windows.Int32Rect GetTilingReference(System.Windows.Int32Rect inputBoundingRectangle, System.Windows.Int32Rect outputBoundingRectangle)
        {
            // Width is doubled first when X is tiled, then both sizes are halved Level times and
            // clamped to 1; a 256×256 output with X tiled at level 2 gives 512>>2 = 128 wide and
            // 256>>2 = 64 high.
            Int32 width = (TilingDimension & ProcessingDimensions.X) != 0 ? 2 * outputBoundingRectangle.Width : outputBoundingRectangle.Width;
            Int32 outputWidth = Math.Max(1, width >> Level);
            Int32 outputHeight = Math.Max(1, outputBoundingRectangle.Height >> Level);

            System.Windows.Int32Rect outputReference = new System.Windows.Int32Rect(0, 0, outputWidth, outputHeight);

            if (DecimationFilter != DecimationFilter.GaussianIir)
            {                
                // Both tables share the larger of the two sizes as their maximum; plain
                // downsampling goes through Affine2d instead of kernels, so no tables are needed
                // then.
                CoordLookupX = GetCoordinateLookup(outputWidth, Math.Max(outputWidth, outputHeight));
                CoordLookupY = GetCoordinateLookup(outputHeight, Math.Max(outputWidth, outputHeight));
            }            

            return outputReference;
        }       

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return pixelType == PixelType.Gray32Float;
        }

        public override SubsetBounds GetBounds(SubsetBounds referenceBounds)
        {
            int maxLevel = AllLevels;       
            return MultiResolutionHelper.GetBounds2d(referenceBounds, ref maxLevel, PadPow2);
        }

        public override Image2dBorder GetBorder2d()
        {
            return PaddingBorder;
        }

        private CoordinateLookup GetCoordinateLookup(Int32 size, Int32 maxSize)
        {
            object filter = GetFilter();
            // Only a PyramidFilter is accepted; its full kernel length is passed as the reach for
            // a full-array index table in Replicate border mode.
            if (filter is PyramidFilter)
            {
                Int32 halfKernelSize = (filter as PyramidFilter).Kernel.Length;
                return WaveletHelper.GenerateIndizes(halfKernelSize, size, maxSize, BorderMode.Repeat, WaveletHelper.IndexMode.FullArray);
            }
            else
                throw new NotSupportedException();
        }
	}
}

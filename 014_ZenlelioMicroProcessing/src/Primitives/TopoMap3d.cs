/*
 * Runs one pass of a subband depth-from-focus topography pipeline per call, with the pass chosen
 * by Pass. The subband passes dispatch on the input pixel type to a complex or a real
 * implementation. The smoothing and majority passes work only on the first slice of the input, and
 * they shape an empty output from the input first. BlockContext gives the subband passes the z
 * origin of the current block and is passed whole to ComposeTopoMap. GetBorder3d tells the block
 * framework how much neighbourhood each filtering pass needs.
 */
using System;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Ipp;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class TopoMap3d : CyriTix.Primitives.ImageProcessingPrimitive3d
    {
        /// <summary>
        /// Selects the step that Execute runs. It also drives GetBorder3d and
        /// SupportsInputPixelType, so their answers change with it.
        /// </summary>
        public TopoMapExecutionMode Pass { get; set; }

        public BlockContext BlockContext { get; set; }

        public int KernelSize { get; set; }

        public int BinomialIterations { get; set; }

        /// <summary>
        /// Passed to Majority2d as its grey range.
        /// </summary>
        public int TopoRange { get; set; }

        public int Levels { get; set; }

        public Image2d GuidanceTopoMap { get; set; }

        public TopoMapAlgorithm TopoMapMethod { get; set; }

        /// <summary>
        /// Passed as maxZ to the complex selection rule only; the real variant does not take it.
        /// </summary>
        public int Dim3rdSize { get; set; }

        public static void SubbandMaxFilter(Image3d[] inputArray, Image3d[] outputArray, int kernelSize, int zOffset, ExecutionSiteHelper siteHelper)
        {
            // The pixel type of the first input decides the variant used for all inputs.
            if (PixelHelper.IsComplex(inputArray[0].PixelType))
            {
                SubbandMaxFilterComplex(inputArray, outputArray, kernelSize, zOffset, siteHelper);
            }
            else
            {
                SubbandMaxFilterReal(inputArray, outputArray, kernelSize, zOffset, siteHelper);
            }
        }

        public static void SubbandSelectionRule(Image3d[] inputArray, Image3d[] outputArray, int maxZ, ExecutionSiteHelper siteHelper)
        {
            if (PixelHelper.IsComplex(inputArray[0].PixelType))
            {
                SubbandSelectionRuleComplex(inputArray, outputArray, maxZ, siteHelper);
            }
            else
            {
                SubbandSelectionRuleReal(inputArray, outputArray, siteHelper);
            }
        }

        public static void ComposeSubbandFusion(Image3d[] inputArray, Image3d[] outputArray, int zOffset, ExecutionSiteHelper siteHelper)
        {
            if (PixelHelper.IsComplex(inputArray[0].PixelType))
            {
                ComposeSubbandFusionComplex(inputArray, outputArray, zOffset, siteHelper);
            }
            else
            {
                ComposeSubbandFusionReal(inputArray, outputArray, zOffset, siteHelper);
            }
        }

        /// <summary>
        /// Kernel passes need KernelSize/2 pixels of margin in x and y and none in z: KernelSize 5
        /// gives 2. The binomial pass takes a margin equal to its iteration count.
        /// </summary>
        public override CyriTix.Primitives.Image3dBorder GetBorder3d()
        {
            switch (this.Pass)
            {
                case TopoMapExecutionMode.SubbandMaxFilter:
                case TopoMapExecutionMode.MajorityFilter:
                    {
                        int borderRadius = this.KernelSize / 2;
                        return new Image3dBorder(borderRadius, borderRadius, 0, borderRadius, borderRadius, 0);
                    }
                case TopoMapExecutionMode.SmoothBinomial:
                    {
                        int borderRadius = this.BinomialIterations;
                        return new Image3dBorder(borderRadius, borderRadius, 0, borderRadius, borderRadius, 0);
                    }
                default:
                    return base.GetBorder3d();
            }
        }

        /// <summary>
        /// MapTopography accepts gray and BGR inputs in 8-bit, 16-bit or float form. Smoothing,
        /// majority and final composition need float gray. The remaining subband passes also accept
        /// complex float.
        /// </summary>
        public override bool SupportsInputPixelType(CyriTix.PixelType pixelType)
        {
            switch (this.Pass)
            {
                case TopoMapExecutionMode.MapTopography:
                    return pixelType == PixelType.Gray8
                        || pixelType == PixelType.Gray16
                        || pixelType == PixelType.Gray32Float
                        || pixelType == PixelType.Bgr24
                        || pixelType == PixelType.Bgr48
                        || pixelType == PixelType.Bgr96Float;
                case TopoMapExecutionMode.SmoothBinomial:
                case TopoMapExecutionMode.MajorityFilter:
                case TopoMapExecutionMode.ComposeTopoMap:
                    return pixelType == PixelType.Gray32Float;

                default:
                    return pixelType == PixelType.Gray32Float || pixelType == PixelType.Gray64ComplexFloat;
            }
        }

        public override void Execute()
        {
            // The wavelet algorithms and subband filtering are accepted (TopoMap and ContentFusion
            // pass their method, Wavelets by default); any other value throws before any work starts.
            switch (TopoMapMethod)
            {
                case TopoMapAlgorithm.Wavelets:
                case TopoMapAlgorithm.SubbandFiltering:
                case TopoMapAlgorithm.ComplexWavelets:
                    break;

                default:
                    throw ProcessingExceptionHelper.UnsupportedParameterValue(this.ToString(), "TopoMapMethod", TopoMapMethod);
            }

            var executionSite = new ExecutionSiteHelper(
                    this.ExecuteSite,
                    this.Pass.ToLocalizedString() + " ..."
            );

            switch (this.Pass)
            {
                case TopoMapExecutionMode.SubbandMaxFilter:
                    // zOffset is the z origin of the block's input box, which lets slices local to
                    // the block be related to their positions in the whole stack.
                    SubbandMaxFilter(
                        this.InputArray,
                        this.OutputArray,
                        this.KernelSize,
                        this.BlockContext.InputBox.Z,
                        executionSite
                    );
                    break;
                case TopoMapExecutionMode.SubbandSelectionRule:
                    SubbandSelectionRule(
                        this.InputArray,
                        this.OutputArray,
                        this.Dim3rdSize,
                        executionSite
                    );
                    break;
                case TopoMapExecutionMode.SmoothBinomial:
                    {
                        // An empty output is shaped like the input before filtering, and then only
                        // slice 0 is smoothed.
                        if (this.OutputArray[0].Depth == 0)
                        {
                            this.OutputArray[0].InitializeFrom(this.InputArray[0]);
                        }
                        BinomialFilter(
                            this.InputArray[0][0],
                            this.OutputArray[0][0],
                            this.BinomialIterations,
                            this.ExecuteSite);
                        break;
                    }
                case TopoMapExecutionMode.ComposeSubbandFusion:
                    ComposeSubbandFusion(
                        this.InputArray,
                        this.OutputArray,
                        this.BlockContext.InputBox.Z,
                        executionSite
                    );
                    break;
                case TopoMapExecutionMode.MajorityFilter:
                    {
                        if (OutputArray[0].Depth == 0)
                        {
                            OutputArray[0].InitializeFrom(this.InputArray[0]);
                        }
                        new Majority2d()
                        {
                            GreyRange = TopoRange,
                            KernelSizeX = KernelSize,
                            KernelSizeY = KernelSize,
                            ExecuteSite = this.ExecuteSite,
                        }.Execute(this.InputArray[0][0], this.OutputArray[0][0]);
                    }
                    break;
                case TopoMapExecutionMode.ComposeTopoMap:
                    ComposeTopoMap(
                        this.InputArray,
                        this.OutputArray,
                        this.GuidanceTopoMap,
                        this.Levels,
                        this.BlockContext,
                        executionSite
                    );
                    break;
                case TopoMapExecutionMode.MapTopography:
                    MapTopography(
                        this.InputArray,
                        this.OutputArray,
                        executionSite
                    );
                    break;
                // An unlisted pass does nothing.
                default:
                    break;
            }
        }

        /// <summary>
        /// Computes the sample variance of the non-negative values. Negative entries are left out
        /// and reduce n, and as soon as n reaches 1 the result is 0. Example: 1, 2, 3, −1 gives
        /// n=3, sum 6, sum of squares 14, and (14−12)/2 = 1.
        /// </summary>
        private unsafe static float Variance(float* pData, long size)
        {
            float sum2;

            float sum = sum2 = 0;
            float n = size;

            for (int i = 0; i < size; i++)
            {
                float value = pData[i];
                if (value < 0)
                {
                    n--;
                    if (n == 1) return 0;
                }
                else
                {
                    sum += value;
                    sum2 += value * value;
                }
            }

            // Evaluates (Σv² − (Σv)²/n)/(n − 1) entirely in single precision.
            return (sum2 - sum / n * sum) / (n - 1);
        }

        /// <summary>
        /// Returns the signed value with the largest magnitude among kernelSize values, scanning
        /// from the last. On equal magnitudes the later value wins, so −3, 2, 3 returns 3. An
        /// all-zero or empty range returns 0.
        /// </summary>
        private unsafe static float AbsMaxN(float* pVal, int kernelSize)
        {
            float max = 0;
            while (--kernelSize >= 0)
            {
                float value = pVal[kernelSize];

                if (Math.Abs(value) > Math.Abs(max))
                {
                    max = value;
                }
            }

            return max;
        }

        /// <summary>
        /// Applies the same rule to complex pixels, comparing by modulus and starting from complex
        /// zero.
        /// </summary>
        private unsafe static Gray64ComplexFloatPixel AbsMaxN(Gray64ComplexFloatPixel* pVal, int kernelSize)
        {
            Gray64ComplexFloatPixel max = new Gray64ComplexFloatPixel(0f);
            while (--kernelSize >= 0)
            {
                Gray64ComplexFloatPixel currentValue = pVal[kernelSize];

                if (currentValue.Abs() > max.Abs())
                {
                    max = currentValue;
                }
            }

            return max;
        }
    }
}

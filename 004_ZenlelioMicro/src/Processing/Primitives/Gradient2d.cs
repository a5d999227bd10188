/*
 * Computes a first difference of GrayU16 images along x, along y, or in both directions, by
 * running GradientFunction through the FilterBase2d kernels with a one-pixel mirrored border.
 */
using System;

using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public class Gradient2d : FilterBase2d
    {

        /// <summary>
        /// Dimension in which the gradient is computed
        /// </summary>
        public ProcessingDimensions Dimension { get; set; }

        /// <summary>
        /// Execute the algorithm on the given input data
        /// </summary>
        public override void Execute()
        {
            // For Dim2D the output is first recreated at the input size as GrayFloat, before the
            // images are locked.
            if (Dimension == ProcessingDimensions.XY)
                Output.InitializeFrom(Input, Image2dInitializeModes.Extent, PixelType.Gray32Float);

            using (new ImageDataLock(new Image2d[] { Input, Output }))
            {
                ExecuteOnData(Input.Data, Output.Data);
            }
        }

        /// <summary>
        /// Check for supported pixel type
        /// </summary>
        /// <param name="pixelType">pixel type to be checked.</param>
        /// <returns>true if pixelType supported, false otherwise.</returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return pixelType == PixelType.Gray16;
        }

        /// <summary>
        /// Returns the size of the border required for correct computation for 
        /// a given dimension.
        /// </summary>
        /// <returns>Border of 1 pixels size for all dimensions.</returns>
        public override Image2dBorder GetBorder2d()
        {
            // GradientFunction reads exactly one neighbour on each side, and mirroring supplies it
            // at the image edges.
            return new Image2dBorder(1, BorderMode.Reflect);
        }

        /// <summary>
        /// Execute Gradient using the supplied pixel Datas.
        /// </summary>
        unsafe public void ExecuteOnData(Image2dData inputData, Image2dData outputData)
        {
            switch (Dimension)
            {
                case ProcessingDimensions.X:
                    RunKernelX(inputData, outputData, new KernelFloatSeparable(GradientFunction));
                    break;
                case ProcessingDimensions.Y:
                    RunKernelY(inputData, outputData, new KernelFloatSeparable(GradientFunction));
                    break;
                case ProcessingDimensions.XY:
                    // Dim2D only runs when the output is GrayFloat; with any other output type the
                    // call returns without writing.
                    if (outputData.PixelType == PixelType.Gray32Float)
                    {
                        RunKernel(inputData, outputData, new KernelFloat(GradientFunction));
                    }
                    break;
                default:
                    // Any other Dimension value throws NotSupportedException.
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Function for convolution.
        /// </summary>
        unsafe private static void GradientFunction(float* pInp, float* pOut, int size, int kernelSize, params object[] list)
        {
            // ptr[i] is the sample for output i, skipping the kernelSize / 2 leading border
            // samples.
            float* ptr = &pInp[kernelSize / 2];
            for (int i = 0; i < size; i++)
            {
                // The result is the next sample minus the previous one and is not halved; for
                // samples 10, 20 and 35 the middle output is 35 - 10 = 25.
                pOut[i] = ptr[i + 1] - ptr[i - 1];
            }
        }

        /// <summary>
        /// Kernel of the XY case: the length of the gradient whose components are the
        /// differences of the two neighbours along x and along y; their sign does not change it.
        /// </summary>
        unsafe private static void GradientFunction(float*[] ppInp, float* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list)
        {
            int cx = kernelSizeX / 2;
            int cy = kernelSizeY / 2;
            float* above = ppInp[cy - 1];
            float* line = ppInp[cy];
            float* below = ppInp[cy + 1];
            for (int i = 0; i < sizeX; i++)
            {
                float gx = line[i + cx - 1] - line[i + cx + 1];
                float gy = above[i + cx] - below[i + cx];
                pOut[i] = (float)Math.Sqrt(gx * gx + gy * gy);
            }
        }

        /// <summary>
        /// public standard construcor for xml serialization
        /// </summary>
        public Gradient2d()
        {

        }
    }
}

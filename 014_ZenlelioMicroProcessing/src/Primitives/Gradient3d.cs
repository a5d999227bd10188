/*
 * Computes a central difference of a single-channel float stack, either along one axis or along
 * all three. Execute gives the output three float channels only in the all-axes case. It then
 * locks both images and passes their data to ExecuteOnData, which chooses the kernel runner for
 * the axis and supplies GradientFunction. The one-pixel duplicated border lets every pixel read a
 * neighbour on each side.
 */
using System;
using CyriTix.Primitives;
using CyriTix;
using Zenlelio.Micro;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Processing.Ipp;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class Gradient3d : FilterBase3d
    {
        public ProcessingDimensions Dimension { get; set; }

        public override void Execute()
        {
            if (Dimension == ProcessingDimensions.XYZ)
            {
                Output.InitializeFrom(Input, Image3dInitializeModes.ZoomUndefined, PixelType.Bgr96Float);
            }

            // The lock holds for the whole kernel run, and the using block releases it even if the
            // kernel throws.
            using (new ImageDataLock(new Image3d[2] { Input, Output }))
            {
                ExecuteOnData(Input.Data, Output.Data);
            }

        }

        /// <summary>
        /// Computes the difference of the neighbouring pixels along the selected dimension.
        /// </summary>
        unsafe public void ExecuteOnData(Image3dData inputData, Image3dData outputData)
        {
            switch (Dimension)
            {
                case ProcessingDimensions.X:
                    RunKernelX(inputData, outputData, new KernelFloatSeparable(GradientFunction));
                    break;
                case ProcessingDimensions.Y:
                    RunKernelY(inputData, outputData, new KernelFloatSeparable(GradientFunction));
                    break;
                case ProcessingDimensions.Z:
                    RunKernelZ(inputData, outputData, new KernelFloatSeparable(GradientFunction));
                    break;
                case ProcessingDimensions.XYZ:
                    // If Output lacks three float channels per pixel, this case writes nothing.
                    if (outputData.PixelType == PixelType.Bgr96Float)
                        RunKernel(inputData, outputData, new KernelFloat(GradientFunction));
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return pixelType == PixelType.Gray32Float;
        }

        public override Image3dBorder GetBorder3d()
        {
            return new Image3dBorder(1, BorderMode.Repeat);
        }

        unsafe private static void GradientFunction(float* pInp, float* pOut, int size, int maxKs, params object[] list)
        {
            // Shifting by half the kernel extent makes index 0 the first real pixel, so ind-1 and
            // ind+1 reach into the border at the row ends.
            float* pIn = pInp + maxKs / 2;

            for(int ind=0; ind<size; ind++)
            {
                // Left neighbour minus right neighbour: values 2, 5 and 9 give 2 - 9 = -7 for the
                // middle pixel, and the centre value itself is not used.
                pOut[ind] = pIn[ind-1] - pIn[ind+1];
            }
        }
    }
}

/*
 * Builds two float kernel arrays, opens the input and output images and, for a Bits16 input,
 * branches on the output pixel type before closing both images in a finally block. No native call
 * is made and no pixels are written.
 */
using CyriTix.Primitives;
using CyriTix;

namespace Zenlelio.Micro.Analyzing.Processing.Primitives
{
    internal class TestIpp1 : ImageProcessingPrimitive2d1In1Out
    {
        public TestIpp1() : base() { }

        public TestIpp1(Image2d input, Image2d output)
            : base(input, output)
        {
        }

        public double Sigma { get; set; }

        public unsafe static void Execute1(Image2d imageIn, Image2d imageOut)
        {
            int strideIn = imageIn.Stride;
            int strideOut = imageOut.Stride;
            float[] filterKernel = new float[10];
            float[] filterKernel2 = new float[10];
            // taps equals the length of both kernel arrays; the loop sets cells 3 to 6 of
            // filterKernel to 1 and leaves the rest at 0.
            int taps = 10;
            for (int i = 3; i < taps - 3; i++) filterKernel[i] = 1;
            // Opened before try so the finally block always closes both images.
            imageIn.BeginAccess();
            imageOut.BeginAccess();
            try
            {
                // Input of any other pixel type skips every branch.
                if (imageIn.PixelType == PixelType.Gray16)
                {
                    switch (imageOut.PixelType)
                    {
                        case PixelType.Gray8:
                            {
                                break;
                            }
                        case PixelType.Gray16:
                            {
                                break;
                            }
                        case PixelType.Gray32Float:
                            {
                                break;
                            }
                    }
                }
            }
            finally
            {
                imageIn.EndAccess();
                imageOut.EndAccess();
            }
        }

        public override void Execute()
        {
            Input.BeginAccess();
            Output.BeginAccess();
            try
            {
                Execute(Input, Output);
            }
            finally
            {
                Input.EndAccess();
                Output.EndAccess();
            }
        }
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Accepts every pixel type.
            return true;
        }
    }
}

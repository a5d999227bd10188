/*
 * Runs watershed segmentation of one 2D image into another through IppPrimitives.Watersheds. The
 * static Execute turns the Mode enum into an integer norm code and opens access on both images. It
 * passes both pixel types and the input's size to the native call and ends access in a finally
 * block. The instance Execute forwards Input, Output and Mode.
 */
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Ipp;

namespace Zenlelio.Micro.Analyzing.Processing.Primitives
{
    internal class Watersheds2dIpp : ImageProcessingPrimitive2d1In1Out
    {
        public Watersheds2dIpp()
        {
        }

        public Watersheds2dIpp(Image2d input, Image2d output) : base(input, output)
        {
        }

        public WatershedsNorm Mode
        {
            get;
            set;
        }

        public static void Execute(Image2d imageIn, Image2d imageOut, WatershedsNorm mode)
        {
            // NormL1 maps to 1, NormL2 to 2, NormInf to int.MaxValue and NormFM to 3, following
            // the scheme DistanceTransform2dIpp uses. Any other value is passed as 0.
            int norm = 0;

            switch (mode)
            {
                case WatershedsNorm.NormL1:
                    norm = 1;
                    break;
                case WatershedsNorm.NormL2:
                    norm = 2;
                    break;
                case WatershedsNorm.NormInf:
                    norm = int.MaxValue;
                    break;
                case WatershedsNorm.NormFM:
                    norm = 3;
                    break;
            }

            imageIn.BeginAccess();
            imageOut.BeginAccess();

            try
            {
                // The region is the input's width and height, and input and output pixel types may
                // differ.
                IppPrimitives.Watersheds(
                    imageIn.PixelType,
                    imageIn.GetDataBufferAtOffset(),
                    imageIn.Stride,
                    imageOut.PixelType,
                    imageOut.GetDataBufferAtOffset(),
                    imageOut.Stride,
                    norm,
                    imageIn.Width,
                    imageIn.Height);
            }
            finally
            {
                imageIn.EndAccess();
                imageOut.EndAccess();
            }
        }

        public override void Execute()
        {
            Execute(Input, Output, Mode);
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return true;
        }
    }
}

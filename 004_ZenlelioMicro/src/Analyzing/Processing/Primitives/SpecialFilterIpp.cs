/*
 * Applies one fixed edge-detection, sharpening, Laplace or high-pass filter from one image into
 * another through native IPP routines. The static Execute opens both images, picks the
 * IppPrimitives call from the filter type, passes each image's data pointer and stride with the
 * input's width and height, and closes both images in a finally block. The instance Execute
 * forwards its Input, Output, FilterType and Size to it.
 */
using CyriTix.Primitives;
using CyriTix;
using Ipp = Zenlelio.Micro.Processing.Ipp;

namespace Zenlelio.Micro.Analyzing.Processing.Primitives
{
    internal class SpecialFilterIpp : ImageProcessingPrimitive2d1In1Out
    {
        public SpecialFilterIpp() : base() { }

        public SpecialFilterIpp(Image2d input, Image2d output)
            : base(input, output)
        {
        }

        public SpecialFilterType FilterType { get; set; }

        /// <summary>
        /// Read only for Laplace and Highpass; the other filters have a fixed size.
        /// </summary>
        public SpecialFilterSize Size { get; set; }

        /// <summary>
        /// Pixels are written over a region the size of the input, so imageOutput1 must be at least
        /// that large; the input is only read.
        /// </summary>
        public static void Execute(Image2d imageInput1, Image2d imageOutput1, SpecialFilterType type, SpecialFilterSize size)
        {
            // Opened before try so the finally block closes both images even if a native call
            // throws.
            imageInput1.BeginAccess();
            imageOutput1.BeginAccess();

            try
            {
                // A type with no case leaves the output unchanged.
                switch (type)
                {
                    case SpecialFilterType.SobelHorizontal:
                        Ipp.IppPrimitives.FilterSobelHorizontal(imageInput1.PixelType, imageInput1.GetDataBufferAtOffset(), imageInput1.Stride, imageOutput1.GetDataBufferAtOffset(), imageOutput1.Stride, imageInput1.Width, imageInput1.Height);
                        break;
                    case SpecialFilterType.SobelVertical:
                        Ipp.IppPrimitives.FilterSobelVertical(imageInput1.PixelType, imageInput1.GetDataBufferAtOffset(), imageInput1.Stride, imageOutput1.GetDataBufferAtOffset(), imageOutput1.Stride, imageInput1.Width, imageInput1.Height);
                        break;
                    case SpecialFilterType.PrewittHorizontal:
                        Ipp.IppPrimitives.FilterPrewittHorizontal(imageInput1.PixelType, imageInput1.GetDataBufferAtOffset(), imageInput1.Stride, imageOutput1.GetDataBufferAtOffset(), imageOutput1.Stride, imageInput1.Width, imageInput1.Height);
                        break;
                    case SpecialFilterType.PrewittVertical:
                        Ipp.IppPrimitives.FilterPrewittVertical(imageInput1.PixelType, imageInput1.GetDataBufferAtOffset(), imageInput1.Stride, imageOutput1.GetDataBufferAtOffset(), imageOutput1.Stride, imageInput1.Width, imageInput1.Height);
                        break;
                    case SpecialFilterType.RobertsUp:
                        Ipp.IppPrimitives.FilterRobertsUp(imageInput1.PixelType, imageInput1.GetDataBufferAtOffset(), imageInput1.Stride, imageOutput1.GetDataBufferAtOffset(), imageOutput1.Stride, imageInput1.Width, imageInput1.Height);
                        break;
                    case SpecialFilterType.RobertsDown:
                        Ipp.IppPrimitives.FilterRobertsDown(imageInput1.PixelType, imageInput1.GetDataBufferAtOffset(), imageInput1.Stride, imageOutput1.GetDataBufferAtOffset(), imageOutput1.Stride, imageInput1.Width, imageInput1.Height);
                        break;
                    case SpecialFilterType.Sharpen:
                        Ipp.IppPrimitives.FilterSharpen(imageInput1.PixelType, imageInput1.GetDataBufferAtOffset(), imageInput1.Stride, imageOutput1.GetDataBufferAtOffset(), imageOutput1.Stride, imageInput1.Width, imageInput1.Height);
                        break;
                    case SpecialFilterType.Laplace:
                        // Size becomes the number passed to the native call: 55 for Size5x5, and
                        // 33 for Size3x3 or any other value. Highpass below follows the same rule.
                        Ipp.IppPrimitives.FilterLaplace(imageInput1.PixelType, imageInput1.GetDataBufferAtOffset(), imageInput1.Stride, imageOutput1.GetDataBufferAtOffset(), imageOutput1.Stride, (size == SpecialFilterSize.Size5x5 ? 55 : 33), imageInput1.Width, imageInput1.Height);
                        break;
                    case SpecialFilterType.Highpass:
                        Ipp.IppPrimitives.FilterHipass(imageInput1.PixelType, imageInput1.GetDataBufferAtOffset(), imageInput1.Stride, imageOutput1.GetDataBufferAtOffset(), imageOutput1.Stride, (size == SpecialFilterSize.Size5x5 ? 55 : 33), imageInput1.Width, imageInput1.Height);
                        break;
                    case SpecialFilterType.ScharrHorizontal:
                        // Scharr runs only on Bits16 input; any other pixel type skips the call
                        // and leaves the output untouched.
                        if (imageInput1.PixelType == PixelType.Gray16)
                            Ipp.IppPrimitives.FilterScharrHorizontal(imageInput1.PixelType, imageInput1.GetDataBufferAtOffset(), imageInput1.Stride, imageOutput1.GetDataBufferAtOffset(), imageOutput1.Stride, imageInput1.Width, imageInput1.Height);
                        break;
                    case SpecialFilterType.ScharrVertical:
                        if (imageInput1.PixelType == PixelType.Gray16)
                            Ipp.IppPrimitives.FilterScharrVertical(imageInput1.PixelType, imageInput1.GetDataBufferAtOffset(), imageInput1.Stride, imageOutput1.GetDataBufferAtOffset(), imageOutput1.Stride, imageInput1.Width, imageInput1.Height);
                        break;
                }

            }
            finally
            {
                imageInput1.EndAccess();
                imageOutput1.EndAccess();
            }
        }

        public override void Execute()
        {
            Input.BeginAccess();
            Output.BeginAccess();
            try
            {
                Execute(Input, Output, FilterType, Size);
            }
            finally
            {
                Input.EndAccess();
                Output.EndAccess();
            }
        }
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Accepts every pixel type, although the Scharr filters act only on Bits16.
            return true;
        }
    }
}

/*
 * Applies one arithmetic operation between every pixel of a 2D image and a constant, writing the
 * result to a second image of the same pixel type. The static Execute checks the types, opens
 * access on both images, dispatches on the mode to an IppPrimitives routine and ends access in a
 * finally block. The instance Execute forwards Input, Output and the Value, Shift and Mode
 * properties.
 */
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Ipp;

namespace Zenlelio.Micro.Analyzing.Processing.Primitives
{
    internal class ArithmeticConstant2dIpp : ImageProcessingPrimitive2d1In1Out
    {
        public ArithmeticConstant2dIpp()
        { }

        public ArithmeticConstant2dIpp(Image2d input, Image2d output) : base(input, output)
        { }

        /// <summary>
        /// Given as a double for every pixel type and handed to the routine unchanged.
        /// </summary>
        public double Value { get; set; }
        /// <summary>
        /// Passed to Add, Sub, Mul and Div; AbsDiff does not receive it.
        /// </summary>
        public int Shift { get; set; }

        public ArithmeticConstant2dIppMode Mode { get; set; }

        public static void Execute(Image2d imageInput1, double value, Image2d imageOutput1, int shift, ArithmeticConstant2dIppMode mode)
        {
            // The type check comes before access begins, so this return leaves nothing to end; a
            // mismatch writes no output.
            if (imageOutput1.PixelType != imageInput1.PixelType)
            {
                return;
            }

            imageInput1.BeginAccess();
            imageOutput1.BeginAccess();

            try
            {
                // A mode outside the listed cases matches nothing and leaves the output unwritten,
                // though access is still opened and closed.
                switch (mode)
                {
                    case ArithmeticConstant2dIppMode.Add:
                        // Width and height come from the input, so the output must be at least as
                        // large.
                        IppPrimitives.AddConstant(
                            imageInput1.PixelType,
                            imageInput1.GetDataBufferAtOffset(),
                            imageInput1.Stride,
                            imageOutput1.GetDataBufferAtOffset(),
                            imageOutput1.Stride,
                            value,
                            shift,
                            imageInput1.Width,
                            imageInput1.Height);
                        break;

                    case ArithmeticConstant2dIppMode.Sub:
                        IppPrimitives.SubConstant(
                            imageInput1.PixelType,
                            imageInput1.GetDataBufferAtOffset(),
                            imageInput1.Stride,
                            imageOutput1.GetDataBufferAtOffset(),
                            imageOutput1.Stride,
                            value,
                            shift,
                            imageInput1.Width,
                            imageInput1.Height);
                        break;

                    case ArithmeticConstant2dIppMode.Mul:
                        IppPrimitives.MulConstant(
                            imageInput1.PixelType,
                            imageInput1.GetDataBufferAtOffset(),
                            imageInput1.Stride,
                            imageOutput1.GetDataBufferAtOffset(),
                            imageOutput1.Stride,
                            value,
                            shift,
                            imageInput1.Width,
                            imageInput1.Height);
                        break;

                    case ArithmeticConstant2dIppMode.Div:
                        IppPrimitives.DivConstant(
                            imageInput1.PixelType,
                            imageInput1.GetDataBufferAtOffset(),
                            imageInput1.Stride,
                            imageOutput1.GetDataBufferAtOffset(),
                            imageOutput1.Stride,
                            value,
                            shift,
                            imageInput1.Width,
                            imageInput1.Height);
                        break;

                    case ArithmeticConstant2dIppMode.AbsDiff:
                        // Absolute difference against a constant runs only for SingleBuffer and
                        // SingleShortBuffer. A SingleFloatBuffer pair, for example, passes the
                        // type check above yet is left unwritten.
                        switch (imageInput1.PixelType)
                        {
                            case PixelType.Gray8:
                            case PixelType.Gray16:
                                IppPrimitives.AbsDiffConstant(
                                       imageInput1.PixelType,
                                       imageInput1.GetDataBufferAtOffset(),
                                       imageInput1.Stride,
                                       imageOutput1.GetDataBufferAtOffset(),
                                       imageOutput1.Stride,
                                       value,
                                       imageInput1.Width,
                                       imageInput1.Height);
                                break;
                        }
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
            Execute(Input, Value, Output, Shift, Mode);
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Every type is reported as supported; a type without a matching routine shows up only
            // when Execute runs.
            return true;
        }
    }
}

/*
 * Folds one 2D image into a second through in-place IppPrimitives routines, with the second image
 * as the destination of add, subtract, multiply or divide. A SingleFloatBuffer second image can
 * also collect sums or squares of the first. The static Execute checks the pixel-type pairing for
 * the mode before opening access. It then dispatches on the mode and ends access in a finally
 * block. The instance Execute passes Input, Output, Shift and Mode.
 */
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Ipp;

namespace Zenlelio.Micro.Analyzing.Processing.Primitives
{
    internal class ArithmeticInplace2dIpp : ImageProcessingPrimitive2d1In1Out
    {
        public ArithmeticInplace2dIpp()
        { }

        public ArithmeticInplace2dIpp(Image2d input, Image2d output) : base(input, output)
        { }

        public int Shift
        {
            get;
            set;
        }

        public ArithmeticInplace2dIppMode Mode
        {
            get;
            set;
        }

        /// <summary>
        /// Width and height come from imageInput1, so imageOutput1 must be at least that large.
        /// </summary>
        public unsafe static void Execute(Image2d imageInput1, Image2d imageOutput1, int parameter, ArithmeticInplace2dIppMode mode)
        {
            // The type checks run before any access begins, so these early returns leave nothing
            // to end; a rejected combination writes nothing.
            switch (mode)
            {
                case ArithmeticInplace2dIppMode.Add:
                    // Add allows an output of the input's type or a SingleFloatBuffer accumulator
                    // of any input type. For example, SingleShortBuffer into SingleFloatBuffer
                    // passes, while SingleShortBuffer into SingleBuffer returns.
                    if (imageOutput1.PixelType != PixelType.Gray32Float && imageOutput1.PixelType != imageInput1.PixelType)
                    {
                        return;
                    }

                    break;
                case ArithmeticInplace2dIppMode.Sub:
                case ArithmeticInplace2dIppMode.Mul:
                case ArithmeticInplace2dIppMode.Div:
                // The default label shares this branch, so an unlisted mode must have matching
                // types and then reaches no case below.
                default:
                    if (imageOutput1.PixelType != imageInput1.PixelType)
                    {
                        return;
                    }

                    break;
                case ArithmeticInplace2dIppMode.AddSquare:
                    // Squares are only collected into a float image.
                    if (imageOutput1.PixelType != PixelType.Gray32Float)
                    {
                        return;
                    }

                    break;
            }

            imageInput1.BeginAccess();
            imageOutput1.BeginAccess();

            try
            {
                switch (mode)
                {
                    case ArithmeticInplace2dIppMode.Add:
                        // A float output always takes the accumulator routine, which receives no
                        // shift, including when the input is float too. Only the same-type path
                        // passes parameter.
                        if (imageOutput1.PixelType == PixelType.Gray32Float)
                        {
                            IppPrimitives.AddInplaceFloatAccumulator(
                                imageInput1.PixelType,
                                imageInput1.GetDataBufferAtOffset(),
                                imageInput1.Stride,
                                (float*)imageOutput1.GetDataBufferAtOffset(),
                                imageOutput1.Stride,
                                imageInput1.Width,
                                imageInput1.Height);
                        }
                        else
                        {
                            IppPrimitives.AddInplace(
                                imageInput1.PixelType,
                                imageInput1.GetDataBufferAtOffset(),
                                imageInput1.Stride,
                                imageOutput1.GetDataBufferAtOffset(),
                                imageOutput1.Stride,
                                imageInput1.Width,
                                imageInput1.Height,
                                parameter);
                        }
                        break;

                    case ArithmeticInplace2dIppMode.Sub:
                        IppPrimitives.SubInplace(
                            imageInput1.PixelType,
                            imageInput1.GetDataBufferAtOffset(),
                            imageInput1.Stride,
                            imageOutput1.GetDataBufferAtOffset(),
                            imageOutput1.Stride,
                            imageInput1.Width,
                            imageInput1.Height,
                            parameter);
                        break;

                    case ArithmeticInplace2dIppMode.Mul:
                        IppPrimitives.MulInplace(
                            imageInput1.PixelType,
                            imageInput1.GetDataBufferAtOffset(),
                            imageInput1.Stride,
                            imageOutput1.GetDataBufferAtOffset(),
                            imageOutput1.Stride,
                            imageInput1.Width,
                            imageInput1.Height,
                            parameter);
                        break;

                    case ArithmeticInplace2dIppMode.Div:
                        IppPrimitives.DivInplace(
                            imageInput1.PixelType,
                            imageInput1.GetDataBufferAtOffset(),
                            imageInput1.Stride,
                            imageOutput1.GetDataBufferAtOffset(),
                            imageOutput1.Stride,
                            imageInput1.Width,
                            imageInput1.Height,
                            parameter);
                        break;

                    case ArithmeticInplace2dIppMode.AddSquare:
                        if (imageOutput1.PixelType == PixelType.Gray32Float)
                        {
                            IppPrimitives.AddSquare(
                                imageInput1.PixelType,
                                imageInput1.GetDataBufferAtOffset(),
                                imageInput1.Stride,
                                (float*)imageOutput1.GetDataBufferAtOffset(),
                                imageOutput1.Stride,
                                imageInput1.Width,
                                imageInput1.Height);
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
            // The static method begins and ends access itself, so nothing is opened here.
            Execute(Input, Output, Shift, Mode);
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return true;
        }
    }
}

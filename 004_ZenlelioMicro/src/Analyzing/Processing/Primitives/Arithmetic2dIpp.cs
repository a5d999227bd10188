/*
 * Combines two 2D images pixel by pixel through native routines in IppPrimitives. The operations
 * are add, subtract, multiply, divide, absolute difference, and a product or square accumulated
 * into a float image. The static Execute opens access on all three images and returns without
 * writing when the pixel types do not fit the chosen mode. Otherwise it dispatches on the mode,
 * and it always ends access in a finally block. The instance Execute feeds it Input, Input2,
 * Output, Shift and Mode. Every pixel type is reported as supported, and the checks inside Execute
 * decide what actually runs.
 */
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Ipp;

namespace Zenlelio.Micro.Analyzing.Processing.Primitives
{
    internal class Arithmetic2dIpp : ImageProcessingPrimitive2d2In1Out
    {
        public Arithmetic2dIpp()
        { }

        public Arithmetic2dIpp(Image2d input1, Image2d input2, Image2d output) : base(input1, input2, output)
        { }

        /// <summary>
        /// Passed as the parameter argument to Add, Sub, Mul and Div; AbsDiff and AddProduct do not
        /// receive it.
        /// </summary>
        public int Shift
        {
            get;
            set;
        }

        public Arithmetic2dIppMode Mode
        {
            get;
            set;
        }

        /// <summary>
        /// Width and height come from imageInput1 alone, so imageInput2 and imageOutput1 must be at
        /// least that large.
        /// </summary>
        public unsafe static void Execute(Image2d imageInput1, Image2d imageInput2, Image2d imageOutput1, int parameter, Arithmetic2dIppMode mode)
        {
            imageInput1.BeginAccess();
            imageInput2.BeginAccess();
            imageOutput1.BeginAccess();

            // The checks sit inside the try, so every early return still ends access on all three
            // images.
            try
            {
                // Both inputs must share a pixel type in every mode; otherwise the output is left
                // unwritten.
                if (imageInput1.PixelType != imageInput2.PixelType)
                {
                    return;
                }

                switch (mode)
                {
                    case Arithmetic2dIppMode.Add:
                        // Add accepts an output of the input's type or a SingleFloatBuffer output.
                        // For example, two SingleBuffer inputs may write to SingleFloatBuffer but
                        // not to SingleShortBuffer.
                        if (imageOutput1.PixelType != PixelType.Gray32Float && imageOutput1.PixelType != imageInput1.PixelType)
                        {
                            return;
                        }

                        break;
                    case Arithmetic2dIppMode.Sub:
                    case Arithmetic2dIppMode.Mul:
                    case Arithmetic2dIppMode.Div:
                    case Arithmetic2dIppMode.AbsDiff:
                    // The default label shares this branch, so an unlisted mode must still have
                    // matching types and then matches no case below, writing nothing.
                    default:
                        if (imageOutput1.PixelType != imageInput1.PixelType)
                        {
                            return;
                        }

                        break;
                    case Arithmetic2dIppMode.AddProduct:
                        // AddProduct only ever writes into a float output, whatever the inputs'
                        // type.
                        if (imageOutput1.PixelType != PixelType.Gray32Float)
                        {
                            return;
                        }

                        break;
                }

                // Each routine gets the pixel type of imageInput1, which the check above has
                // already tied to imageInput2.
                switch (mode)
                {
                    case Arithmetic2dIppMode.Add:
                        IppPrimitives.Add(
                            imageInput1.PixelType,
                            imageInput1.GetDataBufferAtOffset(),
                            imageInput1.Stride,
                            imageInput2.GetDataBufferAtOffset(),
                            imageInput2.Stride,
                            imageOutput1.GetDataBufferAtOffset(),
                            imageOutput1.Stride,
                            imageInput1.Width,
                            imageInput1.Height,
                            parameter);
                        break;

                    case Arithmetic2dIppMode.Sub:
                        IppPrimitives.Sub(
                            imageInput1.PixelType,
                            imageInput1.GetDataBufferAtOffset(),
                            imageInput1.Stride,
                            imageInput2.GetDataBufferAtOffset(),
                            imageInput2.Stride,
                            imageOutput1.GetDataBufferAtOffset(),
                            imageOutput1.Stride,
                            imageInput1.Width,
                            imageInput1.Height,
                            parameter);
                        break;

                    case Arithmetic2dIppMode.Mul:
                        IppPrimitives.Mul(
                            imageInput1.PixelType,
                            imageInput1.GetDataBufferAtOffset(),
                            imageInput1.Stride,
                            imageInput2.GetDataBufferAtOffset(),
                            imageInput2.Stride,
                            imageOutput1.GetDataBufferAtOffset(),
                            imageOutput1.Stride,
                            imageInput1.Width,
                            imageInput1.Height,
                            parameter);
                        break;

                    case Arithmetic2dIppMode.Div:
                        IppPrimitives.Div(
                            imageInput1.PixelType,
                            imageInput1.GetDataBufferAtOffset(),
                            imageInput1.Stride,
                            imageInput2.GetDataBufferAtOffset(),
                            imageInput2.Stride,
                            imageOutput1.GetDataBufferAtOffset(),
                            imageOutput1.Stride,
                            imageInput1.Width,
                            imageInput1.Height,
                            parameter);
                        break;
                    case Arithmetic2dIppMode.AbsDiff:
                        // Absolute difference runs only for the three single-channel types listed,
                        // and no parameter is passed. Any other type falls through and writes
                        // nothing.
                        switch (imageInput1.PixelType)
                        {
                            case PixelType.Gray8:
                            case PixelType.Gray16:
                            case PixelType.Gray32Float:
                                IppPrimitives.AbsDiff(
                                    imageInput1.PixelType,
                                    imageInput1.GetDataBufferAtOffset(),
                                    imageInput1.Stride,
                                    imageInput2.GetDataBufferAtOffset(),
                                    imageInput2.Stride,
                                    imageOutput1.GetDataBufferAtOffset(),
                                    imageOutput1.Stride,
                                    imageInput1.Width,
                                    imageInput1.Height);
                                break;
                        }
                        break;
                    case Arithmetic2dIppMode.AddProduct:
                        switch (imageInput1.PixelType)
                        {
                            // For SingleBuffer and SingleShortBuffer inputs, this mode squares
                            // imageInput1 alone into the float output and never reads imageInput2.
                            // Only float inputs use both images, through AddProduct.
                            case PixelType.Gray8:
                            case PixelType.Gray16:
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
                            case PixelType.Gray32Float:
                                {
                                    if (imageOutput1.PixelType == PixelType.Gray32Float)
                                    {
                                        IppPrimitives.AddProduct(
                                              imageInput1.PixelType,
                                              imageInput1.GetDataBufferAtOffset(),
                                              imageInput1.Stride,
                                              imageInput2.GetDataBufferAtOffset(),
                                              imageInput2.Stride,
                                              (float*)imageOutput1.GetDataBufferAtOffset(),
                                              imageOutput1.Stride,
                                              imageInput1.Width,
                                              imageInput1.Height);
                                    }
                                }
                                break;
                        }
                        break;
                }
            }
            finally
            {
                imageInput1.EndAccess();
                imageInput2.EndAccess();
                imageOutput1.EndAccess();
            }
        }

        public override void Execute()
        {
            // Access is begun on Input and Output here as well as inside the static call, which
            // begins and ends its own access.
            Input.BeginAccess();
            Output.BeginAccess();

            try
            {
                Execute(Input, Input2, Output, Shift, Mode);
            }
            finally
            {
                Output.EndAccess();
                Input.EndAccess();
            }
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Accepts every type; the static Execute applies the real per-mode checks.
            return true;
        }
    }
}

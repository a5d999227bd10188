/*
 * Applies the operation chosen by Operation between each pixel of the input image and the constant
 * Operand, writing the results to the output image. SupportsInputPixelType tells callers which
 * input pixel types the chosen operation accepts. Execute locks the data of both images and passes
 * it to ExecuteOnData, which does the per-pixel work.
 */
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// Image arithmetic primitive with one input and one output image as well as an
    /// operand (constant value) which is performed with every pixel of the input image;
    /// the result is written into the output image.
    /// </summary>
    public partial class MonadicArithmetic2d : ImageProcessingPrimitive2d1In1Out
    {
        private double operand;

        /// <summary>
        /// Initializes a new instance of the <see cref="MonadicArithmetic2d"/> class.
        /// </summary>
        public MonadicArithmetic2d()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MonadicArithmetic2d" /> class.
        /// </summary>
        /// <param name="input">The input image.</param>
        /// <param name="output">The output image.</param>
        public MonadicArithmetic2d(Image2d input, Image2d output) : base(input, output)
        {
        }

        /// <summary>
        /// Gets or sets the operation mode.
        /// </summary>
        public MonadicArithmeticMode Operation { get; set; }

        /// <summary>
        /// Gets or sets the operand that will be combined with the input pixel value in every pixel to produce the output.
        /// </summary>
        public double Operand
        {
            get
            {
                return operand;
            }

            set
            {
                operand = value;
            }
        }

        /// <summary>
        /// Returns true if given pixel type is supported as input image in this primitive.
        /// </summary>
        /// <param name="pixelType">Pixel to test.</param>
        /// <returns>true if pixel type is supported.</returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // The answer depends on Operation, so it must be set before asking; the arithmetic
            // modes share one pixel-type table and the bitwise modes another.
            switch (Operation)
            {
                case MonadicArithmeticMode.Addition:
                case MonadicArithmeticMode.Multiplication:
                case MonadicArithmeticMode.Negation:
                case MonadicArithmeticMode.Inversion:
                case MonadicArithmeticMode.AbsoluteValue:
                case MonadicArithmeticMode.Square:
                case MonadicArithmeticMode.SquareRoot:
                case MonadicArithmeticMode.Logarithm:
                case MonadicArithmeticMode.Exponential:
                case MonadicArithmeticMode.ArcTangent:
                    return SupportsInputPixelTypeArith(pixelType);
                case MonadicArithmeticMode.And:
                case MonadicArithmeticMode.Or:
                case MonadicArithmeticMode.Xor:
                    return SupportsInputPixelTypeBool(pixelType);
                default:
                    // An Operation value outside the listed modes throws instead of reporting
                    // false.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Executes the primitive without a progress context.
        /// </summary>
        public override void Execute()
        {
            // The data of both images stays locked while ExecuteOnData runs; the lock object is
            // disposed when ExecuteOnData returns or throws.
            using (new ImageDataLock(new[] {Input, Output}))
            {
                ExecuteOnData(Input.Data, Output.Data);
            }
        }

        /// <summary>
        /// Supported pixel types of the input image for logical commands (And, Xor, Or).
        /// </summary>
        /// <param name="pixelType">Pixel type.</param>
        /// <returns>Returns 'true' if supported, otherwise 'false'.</returns>
        private static bool SupportsInputPixelTypeBool(PixelType pixelType)
        {
            // For And, Or and Xor only 8- and 16-bit gray without alpha is accepted; wider, float,
            // complex and alpha types return false, and any other type throws.
            switch (pixelType)
            {
                case PixelType.Gray8:
                case PixelType.Gray16:
                    return true;
                case PixelType.Gray32:
                case PixelType.Gray32Float:
                case PixelType.Gray64ComplexFloat:
                    return false;
                default:
                    throw new ArgumentOutOfRangeException("pixelType");
            }
        }

        /// <summary>
        /// Supported pixel types of the input image for arithmetic commands (Add, Multiply, ...).
        /// </summary>
        /// <param name="pixelType">Pixel type.</param>
        /// <returns>Returns 'true' if supported, otherwise 'false'.</returns>
        private static bool SupportsInputPixelTypeArith(PixelType pixelType)
        {
            // Every gray type without alpha is accepted, including float and complex; alpha types
            // return false and unlisted types throw.
            switch (pixelType)
            {
                case PixelType.Gray8:
                case PixelType.Gray16:
                case PixelType.Gray32:
                case PixelType.Gray32Float:
                case PixelType.Gray64ComplexFloat:
                    return true;
                default:
                    throw new ArgumentOutOfRangeException("pixelType");
            }
        }
    }
}

/*
 * Defines a parallel primitive for Haar-wavelet gradients raised to an integer power, on Float32
 * input to one output. It exposes the same input and output interface as the magnitude primitive,
 * so the two can be used in place of each other. Execute checks the images and the step size, then
 * runs ExecuteUnsafe with both images opened. The private pow helper raises doubles to integer
 * exponents.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    using System;
    using CyriTix;
    using CyriTix.Primitives;
    using Zenlelio.Micro.Processing;

    [ParallelImageProcessingPrimitive]
    public partial class ParallelHaarGradientPower2d : ImageProcessingPrimitive2d1In1Out, IHaarGradientMagnitude2d
    {
        /// <summary>
        /// Starts at zero; the setter itself only accepts values above zero.
        /// </summary>
        private int power;
        private int stepSize = 1;

        public ParallelHaarGradientPower2d(Image2d input, Image2d output)
        {
            base.Input = input;
            base.Output = output;
        }

        public ParallelHaarGradientPower2d()
        {
        }

        /// <summary>
        /// Forwards to the base images so that callers using IHaarGradientMagnitude2d set the same
        /// Input and Output.
        /// </summary>
        Image2d IHaarGradientMagnitude2d.Input
        {
            get => 
                base.Input;
            set => 
                base.Input = value;
        }

        Image2d IHaarGradientMagnitude2d.Output
        {
            get => 
                base.Output;
            set => 
                base.Output = value;
        }

        public int Power
        {
            get => 
                this.power;
            set
            {
                // Zero and negative exponents are rejected here, at assignment time, not in
                // Execute.
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException("value", "Value must be greater than zero.");
                }
                this.power = value;
            }
        }

        public int StepSize
        {
            get => 
                this.stepSize;
            set => 
                this.stepSize = value;
        }

        public double SumOfAbsoluteValues { get; private set; }

        /// <summary>
        /// Only the base input check runs here, and the step-size test comes after the output
        /// verification.
        /// </summary>
        public override void Execute()
        {
            Image2d input = base.Input;
            Image2d output = base.Output;
            base.VerifyInput(input);
            base.VerifyOutput(input, output, true, true, true);
            if (this.stepSize < 1)
            {
                throw new ImageProcessingParameterException("StepSize", base.GetType().Name, "Step size must be greater than or equal to one.", null);
            }
            // Access opened here is always closed in the finally block, even when ExecuteUnsafe
            // throws.
            input.BeginAccess();
            output.BeginAccess();
            try
            {
                this.ExecuteUnsafe(output, input);
            }
            finally
            {
                input.EndAccess();
                output.EndAccess();
            }
        }

        public override Image2dBorder GetBorder2d() => 
            new Image2dBorder(this.stepSize, this.stepSize, this.stepSize, this.stepSize, BorderMode.Repeat);

        public override bool SupportsInputPixelType(PixelType pixelType) => 
            (pixelType == PixelType.Gray32Float);

        /// <summary>
        /// Computes a to the power exp by repeated squaring, one step per bit of the exponent; exp
        /// 0 returns 1.
        /// </summary>
        private static double pow(double a, int exp)
        {
            double result = 1.0;
            int remaining = exp;
            // Trace for exp 5 (binary 101). The low bit gives result = a, and a becomes a². The
            // next bit is zero, and a becomes a⁴. The last bit gives result = a·a⁴ = a⁵.
            while (remaining != 0)
            {
                if ((remaining & 1) == 1)
                {
                    result *= a;
                }
                a *= a;
                remaining = remaining >> 1;
            }
            return result;
        }
    }
}

/*
 * Defines a parallel primitive for Haar-wavelet gradient magnitudes that takes one Float32 image
 * in and one out. StepSize sets the sampling distance, the required input border and the minimum
 * image size, and Execute enforces all three before running ExecuteUnsafe. ExecuteUnsafe runs with
 * both images opened for access.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    using CyriTix;
    using CyriTix.Primitives;
    using Zenlelio.Micro.Processing;

    [ParallelImageProcessingPrimitive]
    public partial class ParallelHaarGradientMagnitude2d : ImageProcessingPrimitive2d1In1Out, IHaarGradientMagnitude2d
    {
        /// <summary>
        /// Must be at least one; only Execute checks this, so invalid values are accepted until
        /// then.
        /// </summary>
        private int stepSize = 1;

        public ParallelHaarGradientMagnitude2d(Image2d input, Image2d output)
        {
            base.Input = input;
            base.Output = output;
        }

        public ParallelHaarGradientMagnitude2d()
        {
        }

        /// <summary>
        /// The explicit interface members forward to the base images, so setting through
        /// IHaarGradientMagnitude2d or through the class reaches the same Input and Output.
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

        public int StepSize
        {
            get => 
                this.stepSize;
            set => 
                this.stepSize = value;
        }

        /// <summary>
        /// Only code inside this class can write this value.
        /// </summary>
        public double SumOfAbsoluteValues { get; private set; }

        public override bool SupportsInputPixelType(PixelType pixelType) => 
            (pixelType == PixelType.Gray32Float);

        /// <summary>
        /// The requested border equals the step size on every side, with clamping, which is exactly
        /// what VerifyInput later demands.
        /// </summary>
        public override Image2dBorder GetBorder2d() => 
            new Image2dBorder(this.stepSize, this.stepSize, this.stepSize, this.stepSize, BorderMode.Repeat);

        public override void Execute()
        {
            // The step size is checked before VerifyInput, so a zero or negative step never
            // reaches the size comparisons.
            if (this.stepSize < 1)
            {
                throw new ImageProcessingParameterException("StepSize", base.GetType().Name, "Step size must be greater than or equal to one.", null);
            }
            Image2d input = base.Input;
            Image2d output = base.Output;
            this.VerifyInput(input);
            base.VerifyOutput(input, output, true, true, true);
            // Both images stay open only for the unsafe pass; the finally block closes them even
            // if that pass throws.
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

        /// <summary>
        /// Besides the base checks, each side must be larger than the step. With step 2, a width of
        /// 2 is rejected and a width of 3 passes.
        /// </summary>
        protected void VerifyInput(Image2d input)
        {
            base.VerifyInput(input);
            if (input.Width <= this.stepSize)
            {
                throw ProcessingExceptionHelper.WrongInputSize(base.GetType().Name, ImageDimension.X, input.Width, "> " + this.stepSize);
            }
            if (input.Height <= this.stepSize)
            {
                throw ProcessingExceptionHelper.WrongInputSize(base.GetType().Name, ImageDimension.Y, input.Height, "> " + this.stepSize);
            }
            // Each of the four border sides is tested on its own; one side below the step size is
            // enough to reject the input.
            if ((((input.Border.Left < this.stepSize) || (input.Border.Top < this.stepSize)) || (input.Border.Right < this.stepSize)) || (input.Border.Bottom < this.stepSize))
            {
                string message = $"Input border {input.Border} is too small. Must be greater than or equal to the stepSize {this.stepSize}";
                throw new ImageProcessingInputException(base.GetType().Name, message, null);
            }
        }
    }
}

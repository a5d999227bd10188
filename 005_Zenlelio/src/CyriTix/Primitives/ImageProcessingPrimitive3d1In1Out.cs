/*
 * Base for primitives with one Image3d input and one Image3d output. Execute(input, output) stores
 * both, runs the inherited parameterless Execute, and keeps the images reachable until it returns.
 * Derived code validates with VerifyInput and then VerifyOutput, and each throws the matching
 * ProcessingExceptionHelper exception on the first failed check. The parameterless overloads read
 * the Input and Output properties at call time.
 */
namespace CyriTix.Primitives
{
    using System;
    using Zenlelio.Micro.Processing;

    public abstract class ImageProcessingPrimitive3d1In1Out : ImageProcessingPrimitive
    {
        protected ImageProcessingPrimitive3d1In1Out()
        { }

        protected ImageProcessingPrimitive3d1In1Out(Image3d input, Image3d output)
        {
            this.Input = input;
            this.Output = output;
        }

        public Image3d Input { get; set; }
        public Image3d Output { get; set; }

        public void Execute(Image3d input, Image3d output)
        {
            this.Input = input;
            this.Output = output;

            this.Execute();

            GC.KeepAlive(input);
            GC.KeepAlive(output);
        }

        /// <summary>
        /// Checks null first and then asks SupportsInputPixelType; passing the image in lets a
        /// caller validate the same reference it goes on to use.
        /// </summary>
        protected void VerifyInput(Image3d input)
        {
            if (input == null)
            {
                throw ProcessingExceptionHelper.MissingInput(this.GetType().Name);
            }

            if (!this.SupportsInputPixelType(input.PixelType))
            {
                throw ProcessingExceptionHelper.UnsupportedInputPixelType(this.GetType().Name, input.PixelType);
            }
        }

        [Obsolete("This method cannot guarantee non-null input in a multi-threaded scenario, use VerifyInput(Image3d) instead.")]
        protected void VerifyInput()
        {
            VerifyInput(Input);
        }

        /// <summary>
        /// With every flag false, only the null check on output runs. The checks run in the order
        /// pixel type, width, height, depth, and the first mismatch throws with the output's value
        /// and the input's expected value. Any true flag reads input's properties, so input must
        /// then be non-null.
        /// </summary>
        protected void VerifyOutput(Image3d input, Image3d output, bool samePixelType = false, bool sameWidth = false, bool sameHeight = false, bool sameDepth = false)
        {
            if (output == null)
            {
                throw ProcessingExceptionHelper.MissingOutput(this.GetType().Name);
            }

            if (samePixelType && output.PixelType != input.PixelType)
            {
                throw ProcessingExceptionHelper.WrongOutputPixelType(this.GetType().Name, output.PixelType, input.PixelType);
            }

            if (sameWidth && output.Width != input.Width)
            {
                throw ProcessingExceptionHelper.WrongOutputSize(this.GetType().Name, ImageDimension.X, output.Width, input.Width);
            }

            if (sameHeight && output.Height != input.Height)
            {
                throw ProcessingExceptionHelper.WrongOutputSize(this.GetType().Name, ImageDimension.Y, output.Height, input.Height);
            }

            if (sameDepth && output.Depth != input.Depth)
            {
                throw ProcessingExceptionHelper.WrongOutputSize(this.GetType().Name, ImageDimension.Z, output.Depth, input.Depth);
            }
        }

        [Obsolete("This method cannot guarantee non-null output, use VerifyOutput(Image3d, Image3d, ...) instead.")]
        protected void VerifyOutput(bool samePixelType = false, bool sameWidth = false, bool sameHeight = false, bool sameDepth = false)
        {
            // Forwards the current Input and Output property values to the checking overload.
            VerifyOutput(Input, Output, samePixelType, sameWidth, sameHeight, sameDepth);
        }
    }
}

/*
 * Combines an 8- or 16-bit grey or colour image stack with a one-slice float height map into a
 * single-slice image of the stack's pixel type. Execute stores the images and checks the height
 * map, then the output, against the input, throwing on the first mismatch. Only after that does it
 * lock the three images and run ExecuteOnData. GetBounds collapses the depth of any region to one
 * slice to match that output.
 */
using CyriTix.Primitives;
using CyriTix;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class HeightTextureMapping2d : ImageProcessingPrimitive
    {
        public HeightTextureMapping2d(Image3d input, Image3d input2, Image3d output)
        {
            this.Input = input;
            this.Input2 = input2;
            this.Output = output;
        }

        public HeightTextureMapping2d()
        {
        }

        public Image3d Input { get; set; }
        public Image3d Input2 { get; set; }
        public Image3d Output { get; set; }

        public void Execute(Image3d input, Image3d input2, Image3d output)
        {
            Input = input;
            Input2 = input2;
            Output = output;

            // The checks run before the lock, so a mismatched image throws before any data is
            // touched. For example, a 512x512x40 Bgr24 stack needs a 512x512x1 Gray32Float height
            // map and a 512x512x1 Bgr24 output.
            CheckInput2(input, input2);
            CheckOutput(input, output);
            using (new ImageDataLock(new Image3d[3] { input, input2, output }))
            {
                ExecuteOnData(input.Data, input2.Data, output.Data, ExecuteSite);
            }
        }

        /// <summary>
        /// The primitive supports 8 and 16 bit grey and colour pixel types
        /// </summary>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Float input is refused explicitly; the stack must hold integer grey or colour
            // pixels.
            switch (pixelType)
            {
                case PixelType.Gray8:
                case PixelType.Gray16:
                case PixelType.Bgr24:
                case PixelType.Bgr48:
                    return true;
                case PixelType.Gray32Float:
                default:
                    return false;
            }
        }

        public override SubsetBounds GetBounds(SubsetBounds referenceBounds)
        {
            // Width and height follow the reference bounds, and only the depth is forced to 1,
            // because the output has one slice.
            SubsetBounds result = referenceBounds.Clone();
            result.SizeZ = 1;
            return result;
        }

        public override void Execute()
        {
            // Forwards the properties, so this path also runs the type and size checks.
            Execute(Input, Input2, Output);
        }

        private void CheckOutput(Image3d input, Image3d output)
        {
            // Output must match the input's pixel type, width and height, but must have depth 1
            // whatever the input depth.
            if (output.PixelType != input.PixelType)
            {
                throw ProcessingExceptionHelper.WrongOutputPixelType(this.ToString(), output.PixelType, input.PixelType);
            }
            if (output.Width != input.Width)
            {
                throw ProcessingExceptionHelper.WrongOutputSize(this.ToString(), ImageDimension.X, output.Width, input.Width, 0);
            }
            if (output.Height != input.Height)
            {
                throw ProcessingExceptionHelper.WrongOutputSize(this.ToString(), ImageDimension.Y, output.Height, input.Height, 0);
            }
            if (output.Depth != 1)
            {
                throw ProcessingExceptionHelper.WrongOutputSize(this.ToString(), ImageDimension.Z, output.Depth, 1, 0);
            }

        }

        private void CheckInput2(Image3d input, Image3d input2)
        {
            // The height map must be one float slice with the input's width and height.
            if (input2.PixelType != PixelType.Gray32Float)
            {
                throw ProcessingExceptionHelper.WrongInputPixelType(this.ToString(), input2.PixelType, PixelType.Gray32Float, 1);
            }
            if (input2.Width != input.Width)
            {
                throw ProcessingExceptionHelper.WrongInputSize(this.ToString(), ImageDimension.X, input2.Width, input.Width, 1);
            }
            if (input2.Height != input.Height)
            {
                throw ProcessingExceptionHelper.WrongInputSize(this.ToString(), ImageDimension.Y, input2.Height, input.Height, 1);
            }
            if (input2.Depth != 1)
            {
                throw ProcessingExceptionHelper.WrongInputSize(this.ToString(), ImageDimension.Z, input2.Depth, 1, 1);
            }

        }

    }
}

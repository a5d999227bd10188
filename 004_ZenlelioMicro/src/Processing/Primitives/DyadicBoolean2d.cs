/*
 * Applies one BooleanOperation to two images of the same size and pixel type. It checks the input
 * type first, then holds the data of all three images locked while ExecuteOnData runs.
 */
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// The binary combination operation primitive
    /// </summary>
    public partial class DyadicBoolean2d : ImageProcessingPrimitive2d2In1Out
    {
        /// <summary>
        /// Gets or sets the operation.
        /// </summary>
        /// <value>The operation.</value>
        public BooleanOperation Operation { get; set; }

        /// <inheritdoc />
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Gray8:
                case PixelType.Gray16:
                case PixelType.Gray32:
                    return true;
            }
            return false;
        }

        /// <inheritdoc />
        public override void Execute()
        {
            // Only the first input's type is tested here; the next call then requires equal size
            // and pixel type across all three images.
            if (!SupportsInputPixelType(Input.PixelType))
            {
                throw ProcessingExceptionHelper.UnsupportedInputPixelType(GetType().Name, Input.PixelType);
            }
            ProcessingExceptionHelper.VerifySameSizeAndPixelType(this, Input, Input2, Output);
            // Released in the finally block even if ExecuteOnData throws.
            var data = new ImageDataLock(Input, Input2, Output);
            try
            {
                ExecuteOnData(Input.Data, Input2.Data, Output.Data, Operation, ExecuteSite);
            }
            finally
            {
                if (data != null) data.Dispose();
            }
        }
    }
}

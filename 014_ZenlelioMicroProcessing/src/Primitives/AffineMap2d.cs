/*
 * Fills a GrayComplex64 output image with the displacement map of the affine transform held in
 * Matrix; no input image is used. For tiled runs, ModifyMatrix moves the transform's origin to the
 * tile corner so the map is evaluated in tile-local coordinates.
 */
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// Remaps the input image using an affine disparity map specified by the Matrix property.
    /// This implementation has no input.
    /// </summary>
    public class AffineMap2d : AffineBase2d
    {
        public AffineMap2d()
        {

        }

        public AffineMap2d(Image2d output) : base(null, output)
        {

        }


        /// <summary>
        /// Internal method started by main Execute()-Method.
        /// </summary>
        /// <param name="outputData">The pointer to the output image.</param>
        public virtual void ExecuteOnData(Image2dData outputData)
        {
            AffineDisparityMap(outputData);
        }

        /// <summary>
        /// Main Execution method.
        /// </summary>
        public override void Execute()
        {
            // Any other output pixel type is rejected before the data is locked.
            if (Output.PixelType != PixelType.Gray64ComplexFloat)
            {
                throw new ImageProcessingOutputException("OutputPixelType must be Gray64ComplexFloat");
            }
            using (new ImageDataLock(Output)) ExecuteOnData(Output.Data);
        }

        public override void ModifyMatrix(TileContext tileContext)
        {
            // Works on a new Matrix built from the stored one and then replaces Matrix with the
            // result, so a second call would shift the already adjusted matrix again.
            Matrix matrix = new Matrix(Matrix);

            // Column vector of the negated tile corner, e.g. a tile at (256, 128) gives {-256,
            // -128}; the same shift is used for both origins.
            double[,] outputRectShift = { { -tileContext.OutputRect.X }, { -tileContext.OutputRect.Y } };

            matrix = matrix.GetOriginTransform(outputRectShift, outputRectShift);

            Matrix = matrix;
        }

        /// <summary>
        /// Indicates whether or not a pixel type as input image is allowed.
        /// </summary>
        /// <param name="pixelType">The pixel type to be checked.</param>
        /// <returns>True if pixel type is allowed, else false</returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // There is no input, so any type is accepted.
            return true;
        } 
    }
}

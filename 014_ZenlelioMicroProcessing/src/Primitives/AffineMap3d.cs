/*
 * Writes the displacement map of the 3D affine transform in Matrix into the output volume, without
 * any input. ModifyMatrix moves the origin to the block corner so each block is filled in its own
 * coordinates.
 */
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;
namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// Remaps the input image using an affine 3d disparity map specified by the Matrix property.
    /// This implementation has no input.
    /// </summary>
    public class AffineMap3d : AffineBase3d
    {
        public AffineMap3d()
        {

        }

        public AffineMap3d(Image3d output)
            : base(null, output)
        {

        }

        /// <summary>
        /// Internal method started by main Execute()-Method.
        /// </summary>
        /// <param name="outputData">The pointer to the output image.</param>
        public virtual void ExecuteOnData(Image3dData outputData)
        {
            AffineDisparityMap(outputData);
        }

        /// <summary>
        /// Main Execution method.
        /// </summary>
        public override void Execute()
        {
            // Unlike the 2D map, no output pixel type is checked before the data is locked.
            using (new ImageDataLock(Output)) ExecuteOnData(Output.Data);
        }

        public override void ModifyMatrix(BlockContext blockContext)
        {
            // The result replaces Matrix, so each call shifts the matrix that is already stored.
            Matrix matrix = new Matrix(Matrix);

            // Negated block corner as a 3x1 column, e.g. a block at (64, 0, 32) gives {-64, 0,
            // -32}, passed as both shifts.
            double[,] outputBoxShift = { { -blockContext.OutputBox.X }, { -blockContext.OutputBox.Y },{ -blockContext.OutputBox.Z }};

            matrix = matrix.GetOriginTransform(outputBoxShift, outputBoxShift);

            Matrix = matrix;
        }

        /// <summary>
        /// Indicates whether or not a pixel type as input image is allowed.
        /// </summary>
        /// <param name="pixelType">The pixel type to be checked.</param>
        /// <returns>True if pixel type is allowed, else false</returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Accepts any type since there is no input.
            return true;
        }
    }
}

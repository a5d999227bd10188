/*
 * The displacement map that AffineMap2d writes (absent; a standard definition): for every output
 * pixel p the affine matrix gives the input position M p (as the resampling of AffineTransform maps
 * it), and the pixel holds the displacement M p - p, x in the first and y in the second component,
 * as DisparityWarping2d reads a disparity (the output pixel p takes the input value at p + d(p)).
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    using CyriTix;
    using CyriTix.Primitives;
    using Zenlelio.Micro.Processing.Numerics;

    public abstract partial class AffineBase2d
    {
        // Follows the standard definition: displacement of every pixel under the affine matrix.
        protected void AffineDisparityMap(Image2dData outputData)
        {
            var m = new Matrix();
            m.SetObbevikAffineMatrix(this.matrix, 2);
            int components = System.Math.Min(2, outputData.PixelType.GetComponentCount());
            for (int y = 0; y < outputData.height; y++)
            {
                for (int x = 0; x < outputData.width; x++)
                {
                    double dx = m[0, 0] * x + m[0, 1] * y + m[0, 2] - x;
                    double dy = m[1, 0] * x + m[1, 1] * y + m[1, 2] - y;
                    Image2dDataPixels.Set(outputData, x, y, 0, dx);
                    if (components > 1)
                        Image2dDataPixels.Set(outputData, x, y, 1, dy);
                }
            }
        }
    }
}

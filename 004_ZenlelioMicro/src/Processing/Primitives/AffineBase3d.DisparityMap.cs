/*
 * The displacement map that AffineMap3d writes (absent; a standard definition, as the 2D map):
 * every output voxel p holds M p - p, x, y and z in its first three components (a Bgr96Float
 * disparity, as DisparityWarping reads it); an output of fewer components takes the first ones.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    using CyriTix;
    using CyriTix.Primitives;
    using Zenlelio.Micro.Processing.Numerics;

    public abstract partial class AffineBase3d
    {
        // Follows the standard definition: displacement of every voxel under the affine matrix.
        protected void AffineDisparityMap(Image3dData outputData)
        {
            var m = new Matrix();
            m.SetZisAffineMatrix(this.matrix, 3);
            int components = System.Math.Min(3, outputData.PixelType.GetComponentCount());
            var d = new double[3];
            for (int z = 0; z < outputData.depth; z++)
            {
                Image2dData slice = outputData.GetImage2dDataSlice(z);
                for (int y = 0; y < outputData.height; y++)
                {
                    for (int x = 0; x < outputData.width; x++)
                    {
                        d[0] = m[0, 0] * x + m[0, 1] * y + m[0, 2] * z + m[0, 3] - x;
                        d[1] = m[1, 0] * x + m[1, 1] * y + m[1, 2] * z + m[1, 3] - y;
                        d[2] = m[2, 0] * x + m[2, 1] * y + m[2, 2] * z + m[2, 3] - z;
                        for (int c = 0; c < components; c++)
                            Image2dDataPixels.Set(slice, x, y, c, d[c]);
                    }
                }
            }
        }
    }
}

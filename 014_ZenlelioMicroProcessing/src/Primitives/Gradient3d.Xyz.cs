/*
 * The all-axes kernel of Gradient3d (absent; central differences): for each voxel the three
 * differences previous minus next neighbour along x, y and z, stored as the three float channels
 * of the Bgr96Float output (x, y, z in that order), as the single-axis kernel computes them.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class Gradient3d
    {
        unsafe private static void GradientFunction(float*[,] p3Inp, float* pOut, int sizeX, int kernelSizeX, int kernelSizeY, int kernelSizeZ, params object[] list)
        {
            int cx = kernelSizeX / 2;
            int cy = kernelSizeY / 2;
            int cz = kernelSizeZ / 2;
            float* line = p3Inp[cz, cy];
            float* above = p3Inp[cz, cy - 1];
            float* below = p3Inp[cz, cy + 1];
            float* front = p3Inp[cz - 1, cy];
            float* back = p3Inp[cz + 1, cy];
            for (int i = 0; i < sizeX; i++)
            {
                pOut[3 * i] = line[i + cx - 1] - line[i + cx + 1];
                pOut[3 * i + 1] = above[i + cx] - below[i + cx];
                pOut[3 * i + 2] = front[i + cx] - back[i + cx];
            }
        }
    }
}

/*
 * The two kernels of RegistrationFilters2d (absent; standard definitions). SmoothDifference: the
 * pixel minus the mean of its 3x3 neighbourhood (a difference to the smoothed image).
 * EnhancedGradient: the central differences along x and y (half of next minus previous), stored
 * as the real and imaginary part of the complex output pixel.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class RegistrationFilters2d
    {
        unsafe private static void SmoothDifference(float*[] ppInp, float* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list)
        {
            int cx = kernelSizeX / 2;
            int cy = kernelSizeY / 2;
            for (int i = 0; i < sizeX; i++)
            {
                float sum = 0;
                for (int dy = -1; dy <= 1; dy++)
                {
                    float* line = ppInp[cy + dy];
                    sum += line[i + cx - 1] + line[i + cx] + line[i + cx + 1];
                }

                pOut[i] = ppInp[cy][i + cx] - sum / 9f;
            }
        }

        unsafe private static void EnhancedGradient(float*[] ppInp, float* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list)
        {
            int cx = kernelSizeX / 2;
            int cy = kernelSizeY / 2;
            float* line = ppInp[cy];
            for (int i = 0; i < sizeX; i++)
            {
                pOut[2 * i] = 0.5f * (line[i + cx + 1] - line[i + cx - 1]);
                pOut[2 * i + 1] = 0.5f * (ppInp[cy + 1][i + cx] - ppInp[cy - 1][i + cx]);
            }
        }
    }
}

/*
 * The computing half of HaarGradient2d: for every pixel the x gradient is the sum of the StepSize
 * pixels from this one to the right minus the sum of the StepSize pixels to its left (the Haar
 * step of two bins of StepSize pixels, reported at the corner between them), the y gradient the
 * same downwards minus upwards. The bins reach StepSize pixels past the image on every side,
 * which is the border that GetBorder2d asks for.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    using CyriTix;
    using CyriTix.Primitives;

    public partial class HaarGradient2d
    {
        /// <summary>
        /// Writes the x gradient into output1 and the y gradient into output2 (Gray32Float, the
        /// size of the input).
        /// </summary>
        public unsafe void ExecuteOnData(Image2dData input, Image2dData output1, Image2dData output2)
        {
            if (input.PixelType != PixelType.Gray32Float)
            {
                throw ProcessingExceptionHelper.UnsupportedInputPixelType(this.GetType().Name, input.PixelType, 0);
            }

            int step = this.stepSize;
            if (!input.border.IsInside(this.GetBorder2d()))
            {
                throw new ImageProcessingInputException(this.GetType().Name, "The border of the input must be at least the step size " + step + " on every side.", null);
            }

            float** lines = (float**)input.dataLines;
            float** gx = (float**)output1.dataLines;
            float** gy = (float**)output2.dataLines;
            int width = System.Math.Min(input.width, System.Math.Min(output1.width, output2.width));
            int height = System.Math.Min(input.height, System.Math.Min(output1.height, output2.height));
            var site = new ExecutionSiteHelper(this.ExecuteSite, "Haar gradient ...", height);

            for (int y = 0; y < height; y++)
            {
                float* line = lines[y];
                for (int x = 0; x < width; x++)
                {
                    float right = 0, left = 0, down = 0, up = 0;
                    for (int k = 0; k < step; k++)
                    {
                        right += line[x + k];
                        left += line[x - 1 - k];
                        down += lines[y + k][x];
                        up += lines[y - 1 - k][x];
                    }

                    gx[y][x] = right - left;
                    gy[y][x] = down - up;
                }

                if (site.SetProgress_CheckCancel())
                {
                    return;
                }
            }
        }
    }
}

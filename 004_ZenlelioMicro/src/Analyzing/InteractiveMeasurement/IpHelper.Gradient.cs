/*
 * The gradient half of IpHelper (the live-wire costs of PathSearcher): the gradient magnitude read
 * from the GradientSum2d image, its scale 1 / largest gradient, and the gradient direction of each
 * pixel, the central differences (Ix, Iy) made unit length (zero where the image is flat).
 */
using System.Windows;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Analyzing.InteractiveMeasurement
{
    internal partial class IpHelper
    {
        private static int GetValueFrom(Image2d image, int x, int y)
        {
            return image.GetPixel(x, y);
        }

        private double GetNormalizedMaxGradient()
        {
            int max = 0;
            for (int y = 0; y < gradientImage.Height; y++)
            {
                for (int x = 0; x < gradientImage.Width; x++)
                {
                    int value = GetValueFrom(gradientImage, x, y);
                    if (value > max)
                    {
                        max = value;
                    }
                }
            }

            return max == 0 ? 0 : 1.0 / max;
        }

        private void CalculateGradientDirection(Image2d image)
        {
            int width = image.Width;
            int height = image.Height;
            gradientDirectionArray = new Vector[width, height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int left = GetValueFrom(image, x > 0 ? x - 1 : x, y);
                    int right = GetValueFrom(image, x < width - 1 ? x + 1 : x, y);
                    int top = GetValueFrom(image, x, y > 0 ? y - 1 : y);
                    int bottom = GetValueFrom(image, x, y < height - 1 ? y + 1 : y);
                    var gradient = new Vector((right - left) / 2.0, (bottom - top) / 2.0);
                    if (gradient.Length > 0)
                    {
                        gradient.Normalize();
                    }

                    gradientDirectionArray[x, y] = gradient;
                }
            }
        }
    }
}

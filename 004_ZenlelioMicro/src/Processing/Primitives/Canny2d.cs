/*
 * The edge-thinning pass of Canny and Canny2dFunction: non-maximum suppression (Canny 1986). From
 * the X and Y gradient images it takes the gradient magnitude sqrt(gx^2 + gy^2) of every pixel
 * and keeps a pixel as an edge (255 in the byte output) where its magnitude is above 0 and not
 * below the two neighbours along the gradient direction (rounded to 0, 45, 90 or 135 degrees).
 * The second output receives the magnitude map; MaximumGradient keeps the larger of its value
 * before the run and the largest magnitude found.
 */
using System;

using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public class Canny2d : ImageProcessingPrimitive
    {
        private Image2d gradientX;
        private Image2d gradientY;
        private Image2d output;
        private Image2d magnitude;

        /// <summary>
        /// The largest gradient magnitude seen (kept over runs unless reset by the caller).
        /// </summary>
        public float MaximumGradient { get; set; }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return pixelType == PixelType.Gray8
                || pixelType == PixelType.Gray16
                || pixelType == PixelType.Gray32Float;
        }

        public void Execute(Image2d gradientX, Image2d gradientY, Image2d output, Image2d magnitude)
        {
            this.gradientX = gradientX;
            this.gradientY = gradientY;
            this.output = output;
            this.magnitude = magnitude;
            Execute();
        }

        public override void Execute()
        {
            using (new ImageDataLock(new Image2d[] { gradientX, gradientY, output, magnitude }))
            {
                MaximumGradient = Math.Max(MaximumGradient, ExecuteOnData(gradientX.Data, gradientY.Data, output.Data, magnitude.Data));
            }
        }

        /// <summary>
        /// Writes the thinned edges into edgeData and the magnitudes into magnitudeData and
        /// returns the largest magnitude.
        /// </summary>
        public static float ExecuteOnData(Image2dData gradientXData, Image2dData gradientYData, Image2dData edgeData, Image2dData magnitudeData)
        {
            int width = Math.Min(gradientXData.Width, gradientYData.Width);
            int height = Math.Min(gradientXData.Height, gradientYData.Height);
            var gx = new float[width * height];
            var gy = new float[width * height];
            var m = new float[width * height];
            float max = 0;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int i = y * width + x;
                    gx[i] = (float)Image2dDataPixels.Get(gradientXData, x, y, 0);
                    gy[i] = (float)Image2dDataPixels.Get(gradientYData, x, y, 0);
                    m[i] = (float)Math.Sqrt(gx[i] * gx[i] + gy[i] * gy[i]);
                    max = Math.Max(max, m[i]);
                }
            }

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int i = y * width + x;
                    // Direction of the gradient in degrees, folded to 0..180.
                    double angle = Math.Atan2(gy[i], gx[i]) * 180.0 / Math.PI;
                    if (angle < 0)
                    {
                        angle += 180;
                    }

                    int dx, dy;
                    if (angle < 22.5 || angle >= 157.5)
                    {
                        dx = 1; dy = 0;
                    }
                    else if (angle < 67.5)
                    {
                        dx = 1; dy = 1;
                    }
                    else if (angle < 112.5)
                    {
                        dx = 0; dy = 1;
                    }
                    else
                    {
                        dx = -1; dy = 1;
                    }

                    bool edge = m[i] > 0
                        && m[i] >= Neighbour(m, width, height, x + dx, y + dy)
                        && m[i] >= Neighbour(m, width, height, x - dx, y - dy);
                    if (x < edgeData.Width && y < edgeData.Height)
                    {
                        Image2dDataPixels.Set(edgeData, x, y, 0, edge ? 255 : 0);
                    }

                    if (!magnitudeData.IsEmpty && x < magnitudeData.Width && y < magnitudeData.Height)
                    {
                        Image2dDataPixels.Set(magnitudeData, x, y, 0, m[i]);
                    }
                }
            }

            return max;
        }

        private static float Neighbour(float[] m, int width, int height, int x, int y)
        {
            return x < 0 || y < 0 || x >= width || y >= height ? 0 : m[y * width + x];
        }
    }
}

/*
 * Prepares per-pixel edge data from an image: InitializeImage imports it as a 16-bit grey Image2d
 * with a one-pixel border, runs GradientSum2d into an image of the same size, then
 * derives normalizedMaxGradient and the direction array. The getters only read those fields, so an
 * image must have been supplied first.
 */
using System.Windows;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;

namespace Zenlelio.Micro.Analyzing.InteractiveMeasurement
{
    internal partial class IpHelper
    {
        private Image2d gradientImage;
        private double normalizedMaxGradient;
        private Vector[,] gradientDirectionArray;

        public IpHelper(ImageAccessor imageAccessor)
        {
            InitializeImage(imageAccessor);
        }

        public void InitializeImage(ImageAccessor imageAccessor)
        {
            // A null accessor leaves every field unchanged; if the constructor received null,
            // gradientDirectionArray stays null and GetGradientDirection throws
            // NullReferenceException.
            if (imageAccessor != null)
            {
                var image2d = new Image2d();
                image2d.InitializeFrom(imageAccessor, new Int32Rect(0, 0, imageAccessor.Bounds.SizeX, imageAccessor.Bounds.SizeY), new Image2dBorder(1), Image2dInitializeModes.All, PixelType.Gray16);
                gradientImage = new Image2d(image2d.Width, image2d.Height, image2d.PixelType, image2d.Border);

                var gradientAccessor = new GradientSum2d();
                gradientAccessor.Execute(image2d, gradientImage);

                // The scale factor is taken only after the gradient pass has filled gradientImage.
                normalizedMaxGradient = GetNormalizedMaxGradient();
                CalculateGradientDirection(image2d);
            }
        }

        public Vector GetGradientDirection(int x, int y)
        {
            if (x >= 0 && x < gradientDirectionArray.GetLength(0) && y >= 0 && y < gradientDirectionArray.GetLength(1))
            {
                return gradientDirectionArray[x, y];
            }
            else
            {
                return new Vector(0, 0);
            }
        }

        /// <summary>
        /// Returns the normalized gradient at given pixel.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns>normalized gradient [0,1]</returns>
        public double GetNormalizedGradient(int x, int y)
        {
            // Linear in the gradient: 1 where it is 0, dropping as it grows, and within [0,1] only
            // while GetGradient(x, y) * normalizedMaxGradient ≤ 1; for example, a factor of 0.001
            // and a gradient of 250 give 0.75.
            return 1.0 - GetGradient(x, y) * normalizedMaxGradient;
        }

        public int GetGradient(int x, int y)
        {
            return GetValueFrom(gradientImage, x, y);
        }
    }
}

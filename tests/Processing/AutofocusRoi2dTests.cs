using System.Windows;
using CyriTix.Primitives;
using Tests.ProcessingPrimitives;
using Xunit;
using Zenlelio.Micro.Processing.Primitives;

namespace Tests.Processing
{
    /// <summary>
    /// The autofocus ROI search: the ROI goes over the part of the image with the most edges, and
    /// the caller's image is left as it was.
    /// </summary>
    public class AutofocusRoi2dTests
    {
        private const int Width = 64, Height = 48;

        // Vertical stripes two pixels wide in x 40..51, y 10..29; flat grey elsewhere.
        private static byte Pixel(int x, int y) =>
            (byte)(x >= 40 && x < 52 && y >= 10 && y < 30 ? ((x / 2) % 2 == 0 ? 220 : 30) : 100);

        [Fact]
        public void RoiLiesOnTheStripesAndTheImageIsLeftAsItWas()
        {
            Image2d image = MorphologyTests.Gray8(Width, Height, Pixel);

            Int32Rect roi = AutofocusRoi2d.Find(image, new Size(16, 16));

            Assert.InRange(roi.Y, 10, 30 - 16);
            Assert.InRange(roi.X, 52 - 16, 40);
            for (int y = 0; y < Height; y++)
                for (int x = 0; x < Width; x++)
                    Assert.Equal(Pixel(x, y), image.GetPixel(x, y));
        }
    }
}

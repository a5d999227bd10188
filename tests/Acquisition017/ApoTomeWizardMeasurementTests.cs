using System;
using System.Windows;
using CyriTix;
using Xunit;
using Zenlelio.Micro.Acquisition.Wizards;

namespace Tests.Acquisition017
{
    /// <summary>
    /// The ApoTome phase calibration's measurement: the brightness of the difference of two phase
    /// images is the mean gray value over the ROI, clipped to the image; the subtraction of two
    /// phase images runs on images of any size. (The grid focusing's
    /// sharpness needs a camera device, which holds WPF bitmaps and can't be made under Mono.)
    /// </summary>
    public class ApoTomeWizardMeasurementTests
    {
        private static ImageDocument Gray16(int width, int height, Func<int, int, double> value)
        {
            var image = new ImageDocument();
            image.Initialize(PixelType.Gray16, width, height);
            var pixels = new ushort[width * height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    pixels[y * width + x] = (ushort)Math.Round(value(x, y));
                }
            }

            using (var accessor = image.CreateAccessor())
            {
                Assert.True(accessor.CopyPixelsFromArray(pixels, PixelType.Gray16));
            }

            return image;
        }

        [Fact]
        public void BrightnessOfTheDifferenceImageIsTheMeanOverTheRoiClippedToTheImage()
        {
            ImageDocument difference = Gray16(8, 6, (x, y) => 100 * x + y);

            double inside;
            Assert.True(new ApoTomeBrightnessCalculator(difference, null, new Int32Rect(2, 1, 3, 2)).GetBrightnessValueDifference(out inside));
            // x 2..4, y 1..2: mean 300 + 1.5
            Assert.Equal(301.5, inside, 6);

            // reaching past the right and lower edges: measured over x 6..7, y 4..5 only
            double clipped;
            Assert.True(new ApoTomeBrightnessCalculator(difference, null, new Int32Rect(6, 4, 5, 5)).GetBrightnessValueDifference(out clipped));
            Assert.Equal(654.5, clipped, 6);
        }

        [Fact]
        public void TwoSmallImagesAreSubtractedWithoutError()
        {
            ImageDocument first = Gray16(8, 6, (x, y) => 100 * x + y + 50);
            ImageDocument second = Gray16(8, 6, (x, y) => 50);
            var output = new ImageDocument();

            var subtraction = new ApoTomeSubtractFunction(first, second, output);
            subtraction.Execute();

            Assert.Null(subtraction.LastError);
            Assert.Equal(1, output.SubBlocks.Count);
        }
    }
}

/*
 * Feeds one-row Gray16 images into ImageRatioPrimitive and reads its Gray32Float output row back,
 * checking each pixel against a value worked by hand. Plane builds the inputs and Read copies the
 * output out.
 */
using CyriTix;
using CyriTix.Primitives;
using Xunit;
using Zenlelio.Micro.Processing;

namespace Tests.Processing
{
    /// <summary>
    /// ImageRatio's primitive: dual wavelength gives Factor (I1 - Offset1) / (I2 - Offset2) + Offset
    /// (0 below a threshold), single wavelength the change against the reference,
    /// Factor (I1 / I2 - 1) + Offset.
    /// </summary>
    public class ImageRatioPrimitiveTests
    {
        /// <summary>
        /// The width is the number of values, so the output image must be made with that same
        /// width.
        /// </summary>
        private static unsafe Image2d Plane(params ushort[] values)
        {
            var image = new Image2d(values.Length, 1, PixelType.Gray16);
            image.BeginAccess();
            for (int x = 0; x < values.Length; x++)
                ((ushort**)image.Data.dataLines)[0][x] = values[x];
            image.EndAccess();
            return image;
        }

        /// <summary>
        /// Reads only row 0 and assumes a Gray32Float image.
        /// </summary>
        private static unsafe float[] Read(Image2d image)
        {
            image.BeginAccess();
            var result = new float[image.Width];
            for (int x = 0; x < image.Width; x++)
                result[x] = ((float**)image.Data.dataLines)[0][x];
            image.EndAccess();
            return result;
        }

        [Fact]
        public void DualWavelengthRatioWithOffsetsAndThreshold()
        {
            var output = new Image2d(3, 1, PixelType.Gray32Float);
            // Threshold1 is held against the first image: 100 and 200 pass, 50 does not. Offset1
            // keeps its default, and the expected 252 holds only if that default subtracts nothing
            // from 100.
            new ImageRatioPrimitive { RatioMode = RatioMode.DualWavelength, Factor = 100, Offset2 = 10, Offset = 2, Threshold1 = 60 }
                .Execute(Plane(100, 50, 200), Plane(50, 50, 10), output);

            float[] r = Read(output);
            Assert.Equal(252f, r[0], 3);   // 100 * 100 / (50 - 10) + 2
            Assert.Equal(0f, r[1], 3);     // 50 is below the threshold 60
            Assert.Equal(0f, r[2], 3);     // denominator 10 - 10 = 0
        }

        [Fact]
        public void SingleWavelengthGivesTheChangeAgainstTheReference()
        {
            var output = new Image2d(2, 1, PixelType.Gray32Float);
            // The second pixel has reference 0, so the expected result is Offset alone rather than
            // a division.
            new ImageRatioPrimitive { RatioMode = RatioMode.SingleWavelength, Factor = 100, Offset = 5 }
                .Execute(Plane(150, 80), Plane(100, 0), output);

            float[] r = Read(output);
            Assert.Equal(55f, r[0], 3);    // 100 * (1.5 - 1) + 5
            Assert.Equal(5f, r[1], 3);     // no reference: no change
        }
    }
}

/*
 * Runs DyadicArithmetic2d on one-line integer images and compares each output component with
 * hand-computed values. Line writes the values as bytes or ushorts, chosen by the component bit
 * count, three per pixel for colour types. Run builds an output of the first input's type,
 * executes the primitive with both valid-bit counts set to the same value, and reads every
 * component back. The cases cover Divide and ToBitDepth on subtraction, and KeepBitDepth and
 * ToBitDepth on addition, for grey and Bgr48 images.
 */
using CyriTix;
using CyriTix.Primitives;
using Xunit;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;

namespace Tests.Processing
{
    /// <summary>
    /// The bit-depth normalizations that the addition and subtraction functions offer for integer
    /// images (ToBitDepth, KeepBitDepth, and Divide for subtraction), run through the primitive
    /// with the inputs' valid bits. The output starts at 7 in every pixel, so a mode that writes
    /// nothing shows.
    /// </summary>
    public class DyadicArithmeticNormalizationTests
    {
        /// <summary>A one-line image of the given values (three a pixel for the colour types).</summary>
        private static unsafe Image2d Line(PixelType pixelType, params int[] values)
        {
            // For colour types the values are components, so 9 values make 3 pixels.
            int width = PixelHelper.GetIsColor(pixelType) ? values.Length / 3 : values.Length;
            var image = new Image2d(width, 1, pixelType);
            image.BeginAccess();
            for (int i = 0; i < values.Length; i++)
            {
                // Components are addressed by index i, since the line pointer is read as bytes or
                // ushorts rather than as pixels.
                if (PixelHelper.GetComponentBitCount(pixelType) == 8)
                    ((byte**)image.Data.dataLines)[0][i] = (byte)values[i];
                else
                    ((ushort**)image.Data.dataLines)[0][i] = (ushort)values[i];
            }
            image.EndAccess();
            return image;
        }

        private static unsafe int[] Run(DyadicArithmeticMode operation, NormalizeMode normalization, int validBits, Image2d input1, Image2d input2)
        {
            var values = new int[PixelHelper.GetIsColor(input1.PixelType) ? input1.Width * 3 : input1.Width];
            var seven = new int[values.Length];
            for (int i = 0; i < seven.Length; i++)
                seven[i] = 7;
            var output = Line(input1.PixelType, seven);
            new DyadicArithmetic2d { Operation = operation, Normalization = normalization, ValidBitsInput1 = validBits, ValidBitsInput2 = validBits }.Execute(input1, input2, output);
            output.BeginAccess();
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = PixelHelper.GetComponentBitCount(output.PixelType) == 8
                    ? ((byte**)output.Data.dataLines)[0][i]
                    : ((ushort**)output.Data.dataLines)[0][i];
            }
            output.EndAccess();
            return values;
        }

        [Fact]
        public void DivideHalvesTheDifferenceAroundTheMiddleOfTheValidBits()
        {
            var result = Run(DyadicArithmeticMode.Subtraction, NormalizeMode.Divide, 8, Line(PixelType.Gray8, 200, 50, 255, 0), Line(PixelType.Gray8, 100, 50, 0, 255));

            // (a - b) / 2 + 128: (200 - 100) / 2 + 128 = 178 and 0 + 128 = 128. The extremes 255 /
            // 2 + 128 = 255.5 and -255 / 2 + 128 = 0.5 come out as 255 and 0.
            Assert.Equal(new[] { 178, 128, 255, 0 }, result);
        }

        [Fact]
        public void KeepBitDepthClipsTheSumToTheInputsValidBits()
        {
            var result = Run(DyadicArithmeticMode.Addition, NormalizeMode.KeepBitDepth, 12, Line(PixelType.Gray16, 4000, 1000, 0), Line(PixelType.Gray16, 1000, 1000, 0));

            // 12 valid bits cap the sum at 4095: 4000 + 1000 = 5000 becomes 4095, while 1000 +
            // 1000 = 2000 passes.
            Assert.Equal(new[] { 4095, 2000, 0 }, result);
        }

        [Fact]
        public void KeepBitDepthOfAColourImageSplitsTheValidBitsOverItsChannels()
        {
            // 36 valid bits of a Bgr48 pixel are 12 a channel.
            var result = Run(DyadicArithmeticMode.Addition, NormalizeMode.KeepBitDepth, 36, Line(PixelType.Bgr48, 4000, 10, 2000), Line(PixelType.Bgr48, 1000, 20, 2000));

            // Per channel, 5000 becomes 4095, while 10 + 20 = 30 and 2000 + 2000 = 4000 stay.
            Assert.Equal(new[] { 4095, 30, 4000 }, result);
        }

        [Fact]
        public void ToBitDepthMapsTheSumOfTwo12BitImagesOntoTheWordRange()
        {
            var result = Run(DyadicArithmeticMode.Addition, NormalizeMode.ToBitDepth, 12, Line(PixelType.Gray16, 4095, 0, 4095), Line(PixelType.Gray16, 4095, 0, 0));

            // Two 12-bit values sum to 0 through 8190, stretched onto 0 through 65535. So 8190
            // gives 65535, 0 gives 0, and 4095 gives 32767.5, hence the range of one for rounding.
            Assert.Equal(65535, result[0]);
            Assert.Equal(0, result[1]);
            Assert.InRange(result[2], 32767, 32768);
        }

        [Fact]
        public void ToBitDepthMapsTheNegativeDifferencesOfASubtractionToo()
        {
            var result = Run(DyadicArithmeticMode.Subtraction, NormalizeMode.ToBitDepth, 8, Line(PixelType.Gray8, 255, 0, 100), Line(PixelType.Gray8, 0, 255, 100));

            // Differences from -255 to 255 map onto 0 through 255: 255 gives 255, -255 gives 0,
            // and 0 gives 127.5, stored as 128.
            Assert.Equal(new[] { 255, 0, 128 }, result);
        }
    }
}

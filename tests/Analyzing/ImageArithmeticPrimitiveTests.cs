using CyriTix;
using CyriTix.Primitives;
using Xunit;
using Zenlelio.Micro.Processing.Primitives;

namespace Tests.Analyzing
{
    /// <summary>
    /// The point operations that the analysis functions (Negate, Complement) run on 2D images:
    /// MonadicArithmetic2d negates against a saturation value and clips to the pixel type,
    /// Invert2d mirrors every value at the top of the pixel type's range.
    /// </summary>
    public class ImageArithmeticPrimitiveTests
    {
        internal static unsafe Image2d Gray(PixelType pixelType, params int[] values)
        {
            var image = new Image2d(values.Length, 1, pixelType);
            image.BeginAccess();
            byte* line = ((byte**)image.Data.dataLines)[0];
            for (int x = 0; x < values.Length; x++)
            {
                if (pixelType == PixelType.Gray8)
                {
                    line[x] = (byte)values[x];
                }
                else
                {
                    ((ushort*)line)[x] = (ushort)values[x];
                }
            }

            image.EndAccess();
            return image;
        }

        [Fact]
        public void NegationSubtractsFromTheSaturationValueAndClipsBelowZero()
        {
            Image2d input = Gray(PixelType.Gray8, 30, 100, 150);
            Image2d output = Gray(PixelType.Gray8, 7, 7, 7);

            new MonadicArithmetic2d { Operation = MonadicArithmeticMode.Negation, Operand = 100 }.Execute(input, output);

            Assert.Equal(70, output.GetPixel(0, 0));
            Assert.Equal(0, output.GetPixel(1, 0));
            Assert.Equal(0, output.GetPixel(2, 0));
        }

        [Fact]
        public void InvertMirrorsGray16ValuesAtTheTopOfTheRange()
        {
            Image2d input = Gray(PixelType.Gray16, 0, 1000, 65535);
            Image2d output = Gray(PixelType.Gray16, 0, 0, 0);

            new Invert2d().Execute(input, output);

            Assert.Equal(65535, output.GetPixel(0, 0));
            Assert.Equal(64535, output.GetPixel(1, 0));
            Assert.Equal(0, output.GetPixel(2, 0));
        }
    }
}

using System.Runtime.InteropServices;
using CyriTix;
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Processing.Reflection;

namespace Tests.ProcessingFunctions
{
    /// <summary>
    /// A processing function itself (not only its primitive) made and run under Mono: the simple image
    /// generator fills its output with a horizontal ramp, and its parameters are saved and read back
    /// as the scripting's last-parameters memory does (PersistableFunction).
    /// </summary>
    public class ImageGeneratorSimpleTests
    {
        [Fact]
        public void TheFunctionFillsItsOutputWithARampFromMinimumToMaximum()
        {
            var output = new ImageDocument();
            using (var generator = new ImageGeneratorSimple { Output = output, Width = 64, Height = 32, MinimumGrayValue = 10, MaximumGrayValue = 200, Pattern = ImageGeneratorPattern.RampHorizontal, PixelType = PixelType.Gray8 })
            {
                generator.Execute();
                Assert.Null(generator.LastError);
            }

            // Read from the sub block's memory (reading through the accessor maps the data with
            // display types, which this test host lacks).
            Assert.Single(output.SubBlocks);
            Assert.Equal(64, output.Bounds.SizeX);
            Assert.Equal(32, output.Bounds.SizeY);
            var pixels = new byte[64 * 32];
            Marshal.Copy(output.SubBlocks[0].BeginImageDataAccess().GetPtr(), pixels, 0, pixels.Length);
            Assert.InRange(pixels[0], 10, 14);
            Assert.InRange(pixels[63], 196, 200);
            for (int x = 1; x < 64; x++)
                Assert.True(pixels[x] >= pixels[x - 1], "the ramp rises from left to right");
            for (int y = 1; y < 32; y++)
                Assert.Equal(pixels[0], pixels[y * 64]);   // every line the same
        }

        [Fact]
        public void SavedParametersAreReadBackIntoAnotherFunction()
        {
            var storage = new XStorage("ImageGeneratorSimple");
            using (var generator = new ImageGeneratorSimple { Width = 96, Height = 40, MaximumGrayValue = 100, Pattern = ImageGeneratorPattern.RampVertical, PixelType = PixelType.Gray16 })
                new PersistableFunction(generator).SaveToXml(storage);

            using (var restored = new ImageGeneratorSimple())
            {
                new PersistableFunction(restored).LoadFromXml(storage);

                Assert.Equal(96, restored.Width);
                Assert.Equal(40, restored.Height);
                Assert.Equal(100f, restored.MaximumGrayValue);
                Assert.Equal(ImageGeneratorPattern.RampVertical, restored.Pattern);
                Assert.Equal(PixelType.Gray16, restored.PixelType);
            }
        }
    }
}

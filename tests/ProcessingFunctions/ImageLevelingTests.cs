using CyriTix;
using Xunit;
using Zenlelio.Micro.Processing;

namespace Tests.ProcessingFunctions
{
    /// <summary>
    /// Image leveling with its default settings (black 0, white 1000, gamma 1, full output range)
    /// leaves the pixels as they are, the top value included.
    /// </summary>
    public class ImageLevelingTests
    {
        [Fact]
        public void DefaultLevelingKeepsTheTopValue()
        {
            var input = NormalizeModeFunctionTests.Gray8((x, y) => (byte)(x % 2 == 0 ? 255 : 100));

            var output = new ImageDocument();
            using (var leveling = new ImageLeveling { Input = input, Output = output })
            {
                leveling.Execute();
                Assert.Null(leveling.LastError);
            }

            byte[] pixels = NormalizeModeFunctionTests.Pixels(output);
            Assert.Equal(255, pixels[0]);
            Assert.Equal(100, pixels[1]);
        }
    }
}

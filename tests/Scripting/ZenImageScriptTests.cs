using System.Linq;
using System.Runtime.InteropServices;
using CyriTix;
using Xunit;
using Zenlelio.Micro.Scripting;
using Zenlelio.Micro.Scripting.Enumerations;

namespace Tests.Scripting
{
    /// <summary>
    /// What a script does with images through the scripting API: CreateScaledImage makes a reduced
    /// copy of an image (through the Shrink function).
    /// </summary>
    public class ZenImageScriptTests
    {
        static ZenImage Gray(int width, int height, byte value)
        {
            var image = new ZenImage(width, height);
            byte[] pixels = Enumerable.Repeat(value, width * height).ToArray();
            image.CopyPixelsFromArray(ref pixels, ZenPixelType.Gray8);
            return image;
        }

        // Read from the sub blocks' memory (reading through the accessor maps the data with
        // display types, which this test host lacks).
        static byte[] Pixels(ImageDocument document)
        {
            return document.SubBlocks.SelectMany(block =>
            {
                var bytes = new byte[block.Bounds.SizeX * block.Bounds.SizeY];
                Marshal.Copy(block.BeginImageDataAccess().GetPtr(), bytes, 0, bytes.Length);
                return bytes;
            }).ToArray();
        }

        [Fact]
        public void AScriptMakesAHalfSizeCopy()
        {
            ZenImage input = Gray(40, 20, 77);

            ZenImage half = input.CreateScaledImage(0.5);

            Assert.Equal(20, half.Bounds.SizeX);
            Assert.Equal(10, half.Bounds.SizeY);
            Assert.All(Pixels(half.Core), p => Assert.Equal(77, p));
        }
    }
}

using CyriTix;
using Xunit;
using Zenlelio.Micro.Acquisition;

namespace Tests.Acquisition
{
    /// <summary>
    /// The physiology definition starts from the acquired image: its working document takes the
    /// image's size and pixels and keeps its own name.
    /// </summary>
    public class PhysiologyDefinitionDocumentTests
    {
        [Fact]
        public void TakesTheImagePixelsAndKeepsItsOwnName()
        {
            const int width = 16, height = 8;
            var image = new ImageDocument();
            image.Initialize(PixelType.Gray8, width, height);
            var pixels = new byte[width * height];
            pixels[3 * width + 5] = 200;
            using (var accessor = image.CreateAccessor())
                Assert.True(accessor.CopyPixelsFromArray(pixels, PixelType.Gray8));

            var definition = new PhysiologyDefinitionDocument(image);

            Assert.Equal(width, definition.Bounds.SizeX);
            Assert.Equal(height, definition.Bounds.SizeY);
            Assert.Equal("Physiology Definition", definition.Name);
            // Read from the sub block's memory (the accessor maps data with display types, which this host lacks).
            var copied = new byte[width * height];
            Assert.Single(definition.SubBlocks);
            System.Runtime.InteropServices.Marshal.Copy(definition.SubBlocks[0].BeginImageDataAccess().GetPtr(), copied, 0, copied.Length);
            Assert.Equal(200, copied[3 * width + 5]);
        }
    }
}

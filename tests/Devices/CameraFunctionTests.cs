using CyriTix;
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Devices.Cameras;

namespace Tests.Devices
{
    public class CameraFunctionTests
    {
        // A camera function that writes into channel 2 of an empty document first fills it with
        // blank channels; each one sits at its own place on the channel axis.
        [Fact]
        public void EachAddedChannelStartsAtItsOwnIndex()
        {
            var document = new ImageDocument();

            new CameraFunction("Snap", "Camera", new ComponentId("Camera1"), document, 2, PixelType.Gray16, 4, 4, 16, null);

            Assert.Equal(3, document.SubBlocks.Count);
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(i, document.SubBlocks[i].Bounds.StartC);
            }
        }
    }
}

/*
 * Adds nine colour pixel infos to a group and checks that its text lists all nine.
 */
using CyriTix;
using CyriTix.View;
using Xunit;

namespace Tests.Core005
{
    public class PixelInfoGroupTests
    {
        [Fact]
        public void NineColourPixelsAreListed()
        {
            var group = new PixelInfoGroup();
            for (int i = 0; i < 9; i++)
                group.Add(new PixelInfo(new Bgr24Pixel(), null));

            // Nine parts after splitting on ';' means one entry for each pixel.
            Assert.Equal(9, group.ToString().Split(';').Length);
        }
    }
}

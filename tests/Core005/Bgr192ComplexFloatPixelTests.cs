using CyriTix;
using Xunit;

namespace Tests.Core005
{
    /// <summary>
    /// A grey complex color pixel converts to the same grey level as the grey complex pixel of
    /// that value.
    /// </summary>
    public class Bgr192ComplexFloatPixelTests
    {
        [Fact]
        public void AGreyComplexColorPixelGivesTheGreyLevelOfTheGreyComplexPixel()
        {
            var color = new Bgr192ComplexFloatPixel(1f);
            var gray = new Gray64ComplexFloatPixel(1f, 0f);

            Assert.Equal(gray.ToByte(), color.ToByte());
            Assert.Equal(gray.ToUInt16(), color.ToUInt16());
        }
    }
}

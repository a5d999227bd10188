using System.Xml.Linq;
using CyriTix;
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Devices;

namespace Tests.Devices
{
    public class ImageAcquisitionDataXmlTests
    {
        // The acquisition response writes its pixel type and index dimension by name; each must be
        // written under its own name (not another name of the same value), so that the other side
        // finds "Gray8" / "C" and the data reads back unchanged.
        [Theory]
        [InlineData(PixelType.Gray8, "Gray8", ImageDimension.C, "C")]
        [InlineData(PixelType.Gray16, "Gray16", ImageDimension.M, "M")]
        [InlineData(PixelType.Gray32Float, "Gray32Float", ImageDimension.Z, "Z")]
        [InlineData(PixelType.Bgr24, "Bgr24", ImageDimension.S, "S")]
        public void PixelTypeAndDimensionAreWrittenUnderTheirOwnNames(PixelType pixelType, string pixelTypeName, ImageDimension dimension, string dimensionName)
        {
            var data = new ImageAcquisitionData("Camera") { PixelType = pixelType, IndexDimension = dimension, IndexValue = 3 };
            var st = new XStorage("ImageAcquisition");
            data.SaveToXml(st);

            var xml = XElement.Parse(st.Xml);
            Assert.Equal(pixelTypeName, (string)xml.Element("PixelType"));
            Assert.Equal(dimensionName, (string)xml.Element("IndexDimension"));

            var loaded = new ImageAcquisitionData();
            loaded.LoadFromXml(XStorage.Parse(st.Xml));
            Assert.Equal(pixelType, loaded.PixelType);
            Assert.Equal(dimension, loaded.IndexDimension);
        }
    }
}

using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Metadata;

namespace Tests.Core005
{
    /// <summary>
    /// The cylindrical lenses of an instrument saved to XML are there again when it is loaded.
    /// </summary>
    public class InstrumentMetadataTests
    {
        [Fact]
        public void CylindricalLensesSurviveSaveAndLoad()
        {
            var instrument = new InstrumentMetadata();
            instrument.CylindricalLenses.Open("CylindricalLens:1");
            var st = new XStorage("Instrument");
            instrument.SaveToXml(st);

            var loaded = new InstrumentMetadata();
            loaded.LoadFromXml(XStorage.Parse(st.Xml));

            Assert.NotNull(loaded.CylindricalLenses.Find("CylindricalLens:1"));
        }
    }
}

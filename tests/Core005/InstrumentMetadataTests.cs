/*
 * Round-trips instrument metadata through XML storage. Each test fills one part, saves it to a new
 * storage, parses the saved XML into a fresh instance and checks that the part came back.
 */
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Metadata;

namespace Tests.Core005
{
    /// <summary>
    /// The cylindrical lenses of an instrument saved to XML are there again when it is loaded, and
    /// so are an OTF's correction and immersion.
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
            // Parsing st.Xml into a new storage makes the load read from the serialized text
            // rather than from the storage object that was written.
            loaded.LoadFromXml(XStorage.Parse(st.Xml));

            Assert.NotNull(loaded.CylindricalLenses.Find("CylindricalLens:1"));
        }

        [Fact]
        public void OtfCorrectionAndImmersionSurviveSaveAndLoad()
        {
            var instrument = new InstrumentMetadata();
            var otf = instrument.OTFs.Open("OTF:1");
            otf.Correction = "Plan-Apochromat";
            otf.Immersion = "Oil";
            var st = new XStorage("Instrument");
            instrument.SaveToXml(st);

            var loaded = new InstrumentMetadata();
            loaded.LoadFromXml(XStorage.Parse(st.Xml));

            // The values are read from the loaded instance under the saved id, so they must come
            // from the loaded entry.
            Assert.Equal("Plan-Apochromat", loaded.OTFs.Open("OTF:1").Correction);
            Assert.Equal("Oil", loaded.OTFs.Open("OTF:1").Immersion);
        }
    }
}

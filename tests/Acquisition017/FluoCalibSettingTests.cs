/*
 * Tests how a fluorescence calibration setting takes filter elements and how a list of settings is
 * pruned, judging each setting only by the XML it saves. SettingForSlide builds a fresh setting
 * from stored XML that holds just a lamp emission and then adds a slide. Saved turns a setting
 * into XML text and parses it back, and FirstBand reads the first band of a named spectrum element
 * from that storage.
 */
using CyriTix;
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Acquisition.Wizards;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.LM;

namespace Tests.Acquisition017
{
    public class FluoCalibSettingTests
    {
        /// <summary>
        /// Each call builds a new setting, so the tests and each loop pass below never share one.
        /// </summary>
        private static FluoCalibSetting SettingForSlide()
        {
            var slide = new FluoCalibSlide();
            slide.LoadFromXml(XStorage.Parse("<Slide Name=\"Blue\" Tray=\"1\" Position=\"2\" />"));
            // A stored setting with its lamp's emission (400-700 nm), given the slide anew
            var stored = new XStorage("FluoCalibSetting");
            new BandSpectrum(new[] { new BandSpectrum.Band(400, 700) }).SaveToXml(stored.AddElement("LampEmission"));
            var setting = new FluoCalibSetting();
            // The setting is loaded from parsed XML text, as one read from a file would be.
            setting.LoadFromXml(XStorage.Parse(stored.Xml));
            // The slide is added after loading, so the load cannot replace it.
            setting.AddSlide(slide);
            return setting;
        }

        private static IXStorage Saved(FluoCalibSetting setting)
        {
            var st = new XStorage("FluoCalibSetting");
            setting.SaveToXml(st);
            // Parsing the saved text means the assertions see exactly what a later reload would
            // see.
            return XStorage.Parse(st.Xml);
        }

        private static BandSpectrum.Band FirstBand(IXStorage st, string name)
        {
            // Starts from an empty spectrum that LoadFromXml fills; Bands[0] throws if the named
            // element holds no band.
            var spectrum = new BandSpectrum(new BandSpectrum.Band[0]);
            spectrum.LoadFromXml(st.GetElement(name));
            return spectrum.Bands[0];
        }

        // A reflector cube gives the setting its excitation and emission bands and its turret position,
        // which the wizard stores with the setting.
        [Fact]
        public void ReflectorCubeGivesExcitationAndEmissionBands()
        {
            FluoCalibSetting setting = SettingForSlide();
            var cube = new ReflectorConfiguration { Type = ChangerElementType.FluoReflector, Position = 3 };
            cube.WavelengthAreas.Add(new ReflectorWavelengthArea { ExcitationLow = 450, ExcitationHigh = 490, EmissionLow = 500, EmissionHigh = 550 });

            Assert.True(setting.AddFilterElement(cube));

            IXStorage st = Saved(setting);
            // The defaults false and 0 make a missing attribute fail these checks instead of
            // passing on its default.
            Assert.True(st.GetAttributeValue("IsCombinedReflector", false));
            Assert.Equal(3, st.GetAttributeValue("ReflectorChangerPos", 0));
            Assert.Equal(450, FirstBand(st, "ExcitationFilter").Lower);
            Assert.Equal(550, FirstBand(st, "EmissionFilter").Upper);
            Assert.Null(st.GetElement("BeamsplitterEmission"));
        }

        // An element that filters nothing the setting knows is refused and leaves the setting as it was.
        [Fact]
        public void UnsupportedElementIsRefused()
        {
            FluoCalibSetting setting = SettingForSlide();
            var cube = new ReflectorConfiguration { Type = ChangerElementType.FluoReflector, Position = 3 };
            cube.WavelengthAreas.Add(new ReflectorWavelengthArea { ExcitationLow = 450, ExcitationHigh = 490, EmissionLow = 500, EmissionHigh = 550 });
            setting.AddFilterElement(cube);

            // A Tl element at position 2 is refused.
            Assert.False(setting.AddFilterElement(new ChangerElementConfiguration { Type = ChangerElementType.Tl, Position = 2 }));

            IXStorage st = Saved(setting);
            // Position 3 and the upper excitation edge 490 still come from the cube, not from the
            // refused element.
            Assert.Equal(3, st.GetAttributeValue("ReflectorChangerPos", 0));
            Assert.Equal(490, FirstBand(st, "ExcitationFilter").Upper);
        }

        // Pruning a sorted list keeps the first of each run of equal settings and names it in every
        // later one's reason, and keeps a last setting that differs from the one before.
        [Fact]
        public void RemoveNotUniqueByScoreKeepsFirstOfEachRun()
        {
            var list = new FluoCalibSettingList();
            for (int i = 0; i < 4; i++)
            {
                FluoCalibSetting setting = SettingForSlide();
                var cube = new ReflectorConfiguration { Type = ChangerElementType.FluoReflector, Position = 3 };
                cube.WavelengthAreas.Add(new ReflectorWavelengthArea { ExcitationLow = 450, ExcitationHigh = 490, EmissionLow = 500, EmissionHigh = 550 });
                setting.AddFilterElement(cube);
                list.Add(setting);
            }

            // The comparer returns 0 only when both settings sit past index 0, so list[1], list[2]
            // and list[3] form one run of equal settings and list[0] differs from all of them. The
            // kept list is therefore list[0] and list[1], and "{0}" is filled from the first of
            // the run.
            FluoCalibSettingList kept = list.RemoveNotUniqueByScore((a, b) => list.IndexOf(a) > 0 && list.IndexOf(b) > 0 ? 0 : 1, "worse than {0}");

            Assert.Equal(new[] { list[0], list[1] }, kept);
            // InstanceNr is read from list[1]'s saved XML, the value the reason of list[3] must
            // name.
            string first = Saved(list[1]).GetAttributeValue("InstanceNr", 0).ToString();
            Assert.Equal("worse than " + first, Saved(list[3]).GetAttributeValue("RemoveReason", ""));
            // A comparer that always returns 1 makes no two settings equal, so both of the two are
            // kept.
            Assert.Equal(2, new FluoCalibSettingList(new[] { list[0], list[1] }).RemoveNotUniqueByScore((a, b) => 1, "{0}").Count);
        }
    }
}

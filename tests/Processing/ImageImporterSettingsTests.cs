using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Processing.Import;

namespace Tests.Processing
{
    /// <summary>
    /// Import settings without z-stack, time-series or scaling settings (a new instance, or one
    /// loaded from XML without those elements) are saved and come back.
    /// </summary>
    public class ImageImporterSettingsTests
    {
        [Fact]
        public void SettingsWithoutNestedSettingsAreSavedAndLoaded()
        {
            var settings = new ImageImporterSettings { ImportMode = ImageImportMode.Sequential, Prefix = "img_", Suffix = string.Empty };

            var st = new XStorage("ImageImporterSettings");
            settings.SaveToXml(st);
            var loaded = new ImageImporterSettings();
            loaded.LoadFromXml(XStorage.Parse(st.Xml));

            Assert.Equal(ImageImportMode.Sequential, loaded.ImportMode);
            Assert.Equal("img_", loaded.Prefix);
            Assert.Null(loaded.ZStackSettings);
        }
    }
}

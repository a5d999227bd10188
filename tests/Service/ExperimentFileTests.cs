using System.IO;
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Acquisition;

namespace Tests.Service
{
    /// <summary>
    /// The tray's "Start Experiment ...": the chosen experiment file loads into a new HardwareExperiment
    /// (under Mono too, where the collections' WPF views are absent).
    /// </summary>
    public class ExperimentFileTests
    {
        [Fact]
        public void AnExperimentFileLoadsBackWithItsSettings()
        {
            string file = Path.Combine(Path.GetTempPath(), "ExperimentFileTests.czexp");
            var saved = new HardwareExperiment
            {
                ImageName = "run.czi",
                BeforeHardwareSettingName = "Before",
                IsSegmented = true,
            };
            saved.SaveToXmlFile("HardwareExperiment", file);

            var loaded = new HardwareExperiment();
            loaded.LoadFromXmlFile(file);

            Assert.Equal("run.czi", loaded.ImageName);
            Assert.Equal("Before", loaded.BeforeHardwareSettingName);
            Assert.True(loaded.IsSegmented);
            Assert.Empty(loaded.ExperimentBlocks);
        }
    }
}

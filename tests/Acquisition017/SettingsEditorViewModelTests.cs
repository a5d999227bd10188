using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Devices;

namespace Tests.Acquisition017
{
    public class SettingsEditorViewModelTests
    {
        // Reading the hardware into a setting: a device connected through the setting is read
        // through the device manager and handed back to the setting, and a component that the
        // hardware does not report is dropped from the setting.
        [Fact]
        public void ReadingTheHardwareReconnectsTheSettingsDevicesAndDropsUnreportedComponents()
        {
            var id = new ComponentId("time017.SettingsEditorLaserLine");
            var line = new LaserLine(id);
            Microscope.Instance.Register(line);

            var setting = new HardwareSetting();
            setting.Add(id, new Parameter("IsEnabled", "true"));
            line.Disconnect();
            line.Connect(setting);
            Assert.Contains(line, setting.Connections);

            SettingsEditorViewModel.UpdateWithActualHardware(setting);

            Assert.Same(setting, line.DeviceManagerObject);
            Assert.False(setting.Contains(id));
        }
    }
}

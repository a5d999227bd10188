using Xunit;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Scripting;
using Zenlelio.Micro.Scripting.Core;

namespace Tests.Scripting
{
    /// <summary>
    /// The scripting API's hardware settings: a script builds a hardware setting and applies it to
    /// the microscope (Zen.Devices.ApplyHardwareSetting).
    /// </summary>
    public class ZenDevicesCoreTests
    {
        [Fact]
        public void AScriptAppliesAHardwareSettingToTheMicroscope()
        {
            var setting = new ZenHardwareSetting();
            string id = ComponentIds.ObjectiveChanger.ToString();
            // A script adds the parameter by reading it, then sets it.
            setting.GetParameter(id, "Position");
            setting.SetParameter(id, "Position", 3);

            new ZenDevicesCore().ApplyHardwareSetting(setting);

            var objectives = (Changer)Microscope.Instance.FindDevice(ComponentIds.ObjectiveChanger);
            Assert.Equal(3, objectives.ActualPosition);
            Assert.Equal(new[] { "Position" }, setting.GetAllParameterNames(id));
        }
    }
}

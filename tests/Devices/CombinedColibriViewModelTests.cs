using Xunit;
using Zenlelio.Micro.Devices.Compounds;
using Zenlelio.Micro.Devices.Compounds.ViewModels;

namespace Tests.Devices
{
    public class CombinedColibriViewModelTests
    {
        // An LED of the second set that emits light turns the lamp on, as one of the first set does.
        [Fact]
        public void AnEmittingLedOfTheSecondSetTurnsTheLampOn()
        {
            var device = new CombinedColibri();
            var viewModel = new CombinedColibriViewModel();
            viewModel.Device = device;
            Assert.False(viewModel.IsOn);

            device.IsLED2_2Enabled = true;
            device.LED2_2Intensity = 40.0;
            device.Apply();

            Assert.True(viewModel.IsLED2_2LightEmitting);
            Assert.True(viewModel.IsOn);
        }
    }
}

using Xunit;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Devices.Mtb.ViewModels;

namespace Tests.Devices
{
    public class HardwareAutofocusViewModelTests
    {
        // Choosing a radio button unchecks the one chosen before, which writes false to its
        // property; the device keeps the new choice of operation mode, specimen type and periodic
        // autofocus.
        [Fact]
        public void UncheckingTheOldRadioButtonKeepsTheNewChoiceOnTheDevice()
        {
            var device = new HardwareAutofocus(ComponentIds.HardwareAutofocus);
            var viewModel = new HardwareAutofocusViewModel { Device = device };

            viewModel.IsAutofocusOperationModeExactChecked = true;
            viewModel.IsAutofocusOperationModeFastChecked = true;
            viewModel.IsAutofocusOperationModeExactChecked = false;
            Assert.Equal(AutofocusOperationMode.Fast, device.AutofocusParameters.OperationMode);

            viewModel.IsSpecimenTypeReflectiveChecked = true;
            viewModel.IsSpecimenTypeDiffuseChecked = true;
            viewModel.IsSpecimenTypeReflectiveChecked = false;
            Assert.Equal(AutofocusSpecimenType.Diffuse, device.AutofocusParameters.SpecimenType);

            viewModel.IsAutofocusingPeriodicallyOnChecked = true;
            viewModel.IsAutofocusingPeriodicallyOffChecked = false;
            Assert.True(device.ActualIsPeriodicallyRunning);
        }
    }
}

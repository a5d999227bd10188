// Stand-in for the service's MTB hardware autofocus component: the hardware autofocus of the microscope stand-in, whose periodic focusing can be stopped.
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.Components.Mtb
{
    public class MtbAutoFocus : MtbComponent
    {
        public MtbAutoFocus(string componentId, HardwareAutofocus autofocus, SubHardwareManager manager)
            : base(componentId, autofocus, manager)
        {
        }

        /// <summary>
        /// Ends periodic focusing; true once it has stopped.
        /// </summary>
        public bool StopPeriodically()
        {
            HardwareAutofocus autofocus = (HardwareAutofocus)Device;
            autofocus.StopAutofocusPeriodically();
            UpdateParameters(ParameterStatus.Valid);
            return !autofocus.ActualIsPeriodicallyRunning;
        }
    }
}

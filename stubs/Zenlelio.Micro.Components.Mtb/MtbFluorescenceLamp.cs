// Stand-in for the service's MTB fluorescence lamp component: the fluorescence lamp of the microscope stand-in, driven through its parameters.
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.Components.Mtb
{
    public class MtbFluorescenceLamp : MtbComponent
    {
        public MtbFluorescenceLamp(string componentId, FluorescenceLamp device, SubHardwareManager manager)
            : base(componentId, device, manager)
        {
        }
    }
}

// Stand-in for the service's MTB ApoTome phase component: the servo of the microscope stand-in that shifts the ApoTome grid through its phases.
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.Components.Mtb
{
    public class MtbApoTomePhase : MtbContinual
    {
        public MtbApoTomePhase(string componentId, ApoTomePhase phase, SubHardwareManager manager)
            : base(componentId, phase, manager)
        {
        }
    }
}

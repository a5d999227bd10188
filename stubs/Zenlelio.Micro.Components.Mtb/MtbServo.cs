// Stand-in for the service's MTB servo component (aperture stop, zoom...): a servo of the microscope stand-in with one continuous position.
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.Components.Mtb
{
    public class MtbServo : MtbContinual
    {
        public MtbServo(string componentId, Servo servo, SubHardwareManager manager)
            : base(componentId, servo, manager)
        {
        }
    }
}

// Stand-in for the service's MTB component of the transmission filter wheel of a Sutter Lambda DG light source: a changer of the microscope stand-in.
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.Components.Mtb
{
    public class MtbSutterLambdaDGTransmissionChanger : MtbChanger
    {
        public MtbSutterLambdaDGTransmissionChanger(string componentId, Changer changer, SubHardwareManager manager)
            : base(componentId, changer, manager)
        {
        }
    }
}

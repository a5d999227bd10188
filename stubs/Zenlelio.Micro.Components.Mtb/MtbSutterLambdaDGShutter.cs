// Stand-in for the service's MTB component of the shutter of a Sutter Lambda DG light source: a shutter of the microscope stand-in.
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.Components.Mtb
{
    public class MtbSutterLambdaDGShutter : MtbShutter
    {
        public MtbSutterLambdaDGShutter(string componentId, Shutter shutter, SubHardwareManager manager)
            : base(componentId, shutter, manager)
        {
        }
    }
}

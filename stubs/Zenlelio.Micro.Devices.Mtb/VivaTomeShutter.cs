// Stand-in for the device host's shutter of the VivaTome optical sectioning unit (ComponentIds.VivaTomeShutter).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class VivaTomeShutter : Shutter
    {
        public VivaTomeShutter()
            : base(ComponentIds.VivaTomeShutter)
        {
        }

        public VivaTomeShutter(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}

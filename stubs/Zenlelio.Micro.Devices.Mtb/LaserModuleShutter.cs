// Stand-in for the device host's main shutter of the laser module: a Shutter at its own place in the microscope (ComponentIds.LaserModuleShutter).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class LaserModuleShutter : Shutter
    {
        public LaserModuleShutter()
            : base(ComponentIds.LaserModuleShutter)
        {
        }

        public LaserModuleShutter(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}

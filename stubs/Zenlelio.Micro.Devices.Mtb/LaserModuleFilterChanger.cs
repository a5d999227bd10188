// Stand-in for the device host's Laser Module Filter Changer: a Changer at its own place in the microscope (ComponentIds.LaserModuleFilterChanger).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class LaserModuleFilterChanger : Changer
    {
        public LaserModuleFilterChanger()
            : base(ComponentIds.LaserModuleFilterChanger)
        {
        }

        public LaserModuleFilterChanger(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}

// Stand-in for the device host's Emission Filter Changer: a Changer at its own place in the microscope (ComponentIds.EmissionFilterChanger).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class EmissionFilterChanger : Changer
    {
        public EmissionFilterChanger()
            : base(ComponentIds.EmissionFilterChanger)
        {
        }

        public EmissionFilterChanger(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}

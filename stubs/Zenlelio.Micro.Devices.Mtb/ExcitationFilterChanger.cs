// Stand-in for the device host's Excitation Filter Changer: a Changer at its own place in the microscope (ComponentIds.ExcitationFilterChanger).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class ExcitationFilterChanger : Changer
    {
        public ExcitationFilterChanger()
            : base(ComponentIds.ExcitationFilterChanger)
        {
        }

        public ExcitationFilterChanger(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}

// Stand-in for the device host's structured illumination unit's filter changer.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class VivaTomeFilterChanger : Changer
    {
        public VivaTomeFilterChanger()
        {
        }

        public VivaTomeFilterChanger(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}

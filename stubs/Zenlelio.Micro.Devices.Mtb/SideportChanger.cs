// Stand-in for the device host's sideport changer: a changer whose elements lead the light to the side ports.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class SideportChanger : Changer
    {
        public SideportChanger()
        {
        }

        public SideportChanger(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}

// Stand-in for the device host's reflector turret: a changer whose elements are reflector modules.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class ReflectorChanger : Changer
    {
        public ReflectorChanger()
        {
        }

        public ReflectorChanger(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}

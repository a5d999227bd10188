// Stand-in for the device host's second reflector turret.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class ReflectorChanger2 : Changer
    {
        public ReflectorChanger2()
        {
        }

        public ReflectorChanger2(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}

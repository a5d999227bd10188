// Stand-in for the device host's reflected light lamp changer: a changer whose elements are the reflected light lamps.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class ReflectedLightLampChanger : Changer
    {
        public ReflectedLightLampChanger()
        {
        }

        public ReflectedLightLampChanger(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}

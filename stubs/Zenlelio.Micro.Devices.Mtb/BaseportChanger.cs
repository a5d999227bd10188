// Stand-in for the device host's baseport changer: a changer whose elements lead the light to the baseport outputs.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class BaseportChanger : Changer
    {
        public BaseportChanger()
        {
        }

        public BaseportChanger(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}

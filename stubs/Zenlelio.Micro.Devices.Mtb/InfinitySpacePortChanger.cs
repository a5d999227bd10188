// Stand-in for the device host's infinity space port changer.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class InfinitySpacePortChanger : Changer
    {
        public InfinitySpacePortChanger()
        {
        }

        public InfinitySpacePortChanger(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}

// Stand-in for the device host's condenser (compound of the condenser's changers and focus).
namespace Zenlelio.Micro.Devices.Compounds
{
    public class Condenser : LightPathDevice
    {
        public Condenser()
        {
        }

        public Condenser(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}

// Stand-in for the device host's intermediate tube on the light path.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class IntermediateTube : LightPathDevice
    {
        public IntermediateTube()
        {
        }

        public IntermediateTube(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}

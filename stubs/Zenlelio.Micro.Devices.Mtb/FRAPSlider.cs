// Stand-in for the device host's FRAP slider on the light path.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class FRAPSlider : LightPathDevice
    {
        public FRAPSlider()
        {
        }

        public FRAPSlider(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}

// Stand-in for the device host's TIRF slider on the light path.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class TIRFSlider : LightPathDevice
    {
        public TIRFSlider()
        {
        }

        public TIRFSlider(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}

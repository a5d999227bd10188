// Stand-in for the device host's transmitted light halogen lamp: a Lamp at its own place in the microscope (ComponentIds.TLHalogenLamp).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class TransmittedLightLamp : Lamp
    {
        public TransmittedLightLamp()
            : base(ComponentIds.TLHalogenLamp)
        {
        }

        public TransmittedLightLamp(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}

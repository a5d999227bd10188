// Stand-in for the device host's External Lamp: a Lamp at its own place in the microscope (new ComponentId("MTBExternalLamp")).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class ExternalLamp : Lamp
    {
        public ExternalLamp()
            : base(new ComponentId("MTBExternalLamp"))
        {
        }

        public ExternalLamp(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}

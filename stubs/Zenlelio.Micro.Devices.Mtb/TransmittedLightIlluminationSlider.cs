// Stand-in for the device host's Transmitted Light Illumination Slider changer: a Changer at its own place in the microscope (new ComponentId("MTBTransmittedLightIlluminationSlider")).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class TransmittedLightIlluminationSlider : Changer
    {
        public TransmittedLightIlluminationSlider()
            : base(new ComponentId("MTBTransmittedLightIlluminationSlider"))
        {
        }

        public TransmittedLightIlluminationSlider(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}

// Stand-in for the device host's Transmitted Light Shutter: a Shutter at its own place in the microscope (ComponentIds.TLShutter).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class TransmittedLightShutter : Shutter
    {
        public TransmittedLightShutter()
            : base(ComponentIds.TLShutter)
        {
        }
    }
}

// Stand-in for the device host's description of one wavelength area of an emission filter: its emission band in nm.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class EmissionWavelengthArea
    {
        public int EmissionLow { get; set; }

        public int EmissionHigh { get; set; }
    }
}

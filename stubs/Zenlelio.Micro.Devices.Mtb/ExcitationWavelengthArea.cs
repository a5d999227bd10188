// Stand-in for the device host's description of one wavelength area of an excitation filter: its excitation band in nm.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class ExcitationWavelengthArea
    {
        public int ExcitationLow { get; set; }

        public int ExcitationHigh { get; set; }
    }
}

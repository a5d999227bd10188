// Stand-in for the device host's description of one wavelength area of a reflector (filter cube): its excitation and emission bands in nm.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class ReflectorWavelengthArea
    {
        public int ExcitationLow { get; set; }

        public int ExcitationHigh { get; set; }

        public int EmissionLow { get; set; }

        public int EmissionHigh { get; set; }

        /// <summary>
        /// Wavelength (nm) at which the beam splitter passes from reflecting to transmitting.
        /// </summary>
        public double BeamSplitter { get; set; }

        /// <summary>
        /// The emission the reflector passes: the middle of its emission band.
        /// </summary>
        public double EstimatedEmission
        {
            get { return (EmissionLow + EmissionHigh) / 2.0; }
        }
    }
}

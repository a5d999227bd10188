// Stand-in for the device host's VivaTome optical section information element: the optical section thickness the unit reaches at one wavelength.
namespace Zenlelio.Micro.Devices.VivaTome
{
    public class VivaTomeOpticalSectionInformationElement
    {
        public VivaTomeOpticalSectionInformationElement(double wavelength, double thickness)
        {
            Wavelength = wavelength;
            Thickness = thickness;
        }

        /// <summary>
        /// Wavelength in nm.
        /// </summary>
        public double Wavelength { get; private set; }

        /// <summary>
        /// Optical section thickness in µm.
        /// </summary>
        public double Thickness { get; private set; }
    }
}

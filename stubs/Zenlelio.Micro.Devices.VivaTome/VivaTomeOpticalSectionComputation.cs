// Stand-in for the device host's VivaTome optics: the depth of the optical section that its grid gives.
using Zenlelio.Micro.Devices.ApoTome;

namespace Zenlelio.Micro.Devices.VivaTome
{
    public static class VivaTomeOpticalSectionComputation
    {
        /// <summary>
        /// Depth (FWHM, µm) of the optical section for a grid of gridFrequency lines per millimetre,
        /// imaged into the sample through the objective (see GridSection.Depth); the refractive index
        /// used is handed back. Wavelength in nanometres. False for values that give no section.
        /// </summary>
        public static bool CalculateDepthFormula(double wavelength, double objectiveMagnification, double numericalAperture, double refractiveIndex,
            double gridFrequency, out double opticalSectionDepth, out double immersionRefractionIndex)
        {
            opticalSectionDepth = 0d;
            immersionRefractionIndex = refractiveIndex;
            if (!(gridFrequency > 0) || !(objectiveMagnification > 0))
            {
                return false;
            }

            return GridSection.Depth(wavelength, refractiveIndex, numericalAperture, 1000d / (gridFrequency * objectiveMagnification), out opticalSectionDepth);
        }
    }
}

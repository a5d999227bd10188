// Stand-in for the device host's optics of grid projection (ApoTome, VivaTome): the depth of the optical section for a grid period in the sample.
using System;

namespace Zenlelio.Micro.Devices.ApoTome
{
    public static class GridSection
    {
        /// <summary>
        /// Depth (FWHM, µm) of the section for a grid of the given period (µm) in the sample:
        /// p / (2 tan α) with sin α = NA / n, at least 0.88 λ / (n - √(n² - NA²)). Wavelength in
        /// nanometres. False when the aperture, index, wavelength or period give no section.
        /// </summary>
        public static bool Depth(double wavelength, double refractiveIndex, double numericalAperture, double gridPeriod, out double depth)
        {
            depth = 0d;
            if (!(wavelength > 0) || !(numericalAperture > 0) || !(refractiveIndex > numericalAperture) || !(gridPeriod > 0)
                || double.IsInfinity(wavelength) || double.IsInfinity(gridPeriod))
            {
                return false;
            }

            double alpha = Math.Asin(numericalAperture / refractiveIndex);
            double lambda = wavelength / 1000d;
            double limit = 0.88 * lambda / (refractiveIndex - Math.Sqrt(refractiveIndex * refractiveIndex - numericalAperture * numericalAperture));
            depth = Math.Max(gridPeriod / (2d * Math.Tan(alpha)), limit);
            return true;
        }
    }
}

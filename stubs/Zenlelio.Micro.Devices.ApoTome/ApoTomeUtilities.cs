// Stand-in for the device host's ApoTome helpers: the depth of the optical section that the projected grid gives.
using System;

namespace Zenlelio.Micro.Devices.ApoTome
{
    public static class ApoTomeUtilities
    {
        /// <summary>
        /// Period of the grid in the sample (µm) and depth (FWHM, µm) of the optical section. The
        /// grid of the given lines per millimetre is imaged into the sample through the objective and
        /// the stand; its contrast is lost once the defocus blur (2 z tan α) reaches half a period,
        /// so the section spans p / (2 tan α), and it is never thinner than the confocal-like limit
        /// 0.88 λ / (n - √(n² - NA²)). Wavelength in nanometres. False for values that give no section.
        /// </summary>
        public static bool DepthFormula(double wavelength, double refractiveIndex, double numericalAperture, double objectiveMagnification,
            double standMagnification, double gridLinesPerMillimeter, out double gridPeriod, out double opticalSectionDepth)
        {
            gridPeriod = 0d;
            opticalSectionDepth = 0d;
            if (!(gridLinesPerMillimeter > 0) || !(objectiveMagnification > 0) || !(standMagnification > 0))
            {
                return false;
            }

            gridPeriod = 1000d / (gridLinesPerMillimeter * objectiveMagnification * standMagnification);
            return GridSection.Depth(wavelength, refractiveIndex, numericalAperture, gridPeriod, out opticalSectionDepth);
        }
    }
}

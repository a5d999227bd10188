/*
 * Holds the optical formulas that turn objective, immersion and device parameters into a focus
 * step or section depth in micrometres. Each method maps the immersion to a refractive index
 * through GetRefractiveIndexFromImmersionTypes, then applies its own formula or delegates to a
 * device-specific routine. Every failure is reported by returning InvalidDistance (positive
 * infinity) instead of throwing. The widefield and stereo formulas are computed here, while the
 * CSU, VivaTome and ApoTome methods wrap device helpers and translate their failure signals.
 */
namespace Zenlelio.Micro.Devices.ViewModels
{
    using System.Diagnostics.CodeAnalysis;
    using System;

    using Zenlelio.Micro.Devices.ApoTome;
    using Zenlelio.Micro.Devices.VivaTome;
    using Zenlelio.Micro.Devices.Yokogawa;
    using Zenlelio.Micro.LM;

    /// <summary>
    /// Provides methods for calculating optimal distances for different optical devices.
    /// </summary>
    public static class OptimalDistanceCalculations
    {
        /// <summary>
        /// Denotes the value that should be returned, if the channel is invalid. This value is <see cref="double.PositiveInfinity"/>.
        /// </summary>
        public const double InvalidDistance = double.PositiveInfinity;

        /// <summary>
        /// Denotes the wavelength for white light, 550 nm.
        /// </summary>
        public const double WhiteLightWavelength = 550;

        /// <summary>
        /// Calculates the optimal distance for widefield LED-Module.
        /// </summary>
        /// <param name="wavelength">
        /// The sensor wavelength in nm.
        /// Only the emission (in fluorescence experiment) or the LED excitation wavelength (in transmitted light experiment) is important.
        /// If excitation and emission is needed (only camera channel), a maximal wavelength has to be passed in the method.
        /// </param>
        /// <param name="immersionTypes">The mediums that are used.</param>
        /// <param name="numericalAperture">The numerical aperture of the objective.</param>
        /// <returns>
        /// The optimal distance for the current channel configuration based on the equations in the Optical Formulars document.
        /// Only the immersion medium, the wavelength, the signal that is used and the numerical aperture are important and have to be passed.
        /// </returns>
        public static double GetOptimalDistanceWidefield(double wavelength, double numericalAperture, ObjectiveImmersionTypes immersionTypes)
        {
            // A zero, negative, NaN or infinite aperture cannot be divided by safely, so positive
            // infinity is returned instead.
            if (numericalAperture <= 0 || double.IsInfinity(numericalAperture) || double.IsNaN(numericalAperture))
            {
                return OptimalDistanceCalculations.InvalidDistance;
            }

            // White light (LED)
            if (double.IsInfinity(wavelength) || double.IsNaN(wavelength))
            {
                // Only NaN and infinity are replaced; zero or negative wavelengths reach the
                // formula as given.
                wavelength = WhiteLightWavelength;
            }

            const double SquarePixelSize = 0.668;

            double refractiveIndex = GetRefractiveIndexFromImmersionTypes(immersionTypes);
            // The result is 0.668 × n × λ(µm) / NA²; for water (1.33) at 550 nm, taken as 0.55 µm,
            // with NA 1.0, this gives 0.668 × 1.33 × 0.55 ≈ 0.4886.
            return SquarePixelSize * refractiveIndex * DistanceUnitItem.FromNanometers(wavelength).TotalMicrometers / Math.Pow(numericalAperture, 2);
        }

        /// <summary>
        /// Calculates the optimal distance for a stereo microscope.
        /// </summary>
        /// <param name="focusDepth">The focus depth of the eyepiece in micrometers.</param>
        /// <returns>
        /// The depth of field of the eyepiece specific to a stereo microscope.
        /// Only the focus depth is important and have to be passed.
        /// </returns>
        public static double GetOptimalDistanceREO(double focusDepth)
        {
            // This is a linear scale of the eyepiece depth with no validation, so callers must
            // pass a positive value: 10 gives 2 and 0 gives 0.
            return 0.2 * focusDepth;
        }

        /// <summary>
        /// Calculates the optimal distance for spinning disk confocal unit technology.
        /// </summary>
        /// <param name="wavelength">The sensor wavelength in nm.<para>Only the emission is important</para>.</param>
        /// <param name="immersionTypes">The mediums that are used.</param>
        /// <param name="objectiveMagnification">The objective magnifiaction.</param>
        /// <param name="numericalAperture">The numerical aperture of the objective.</param>
        /// <returns>The optimal distance for spinning disk confocal unit in micrometers.</returns>
        public static double GetOptimalDistanceYokogawaCSU(double wavelength, double objectiveMagnification, double numericalAperture, ObjectiveImmersionTypes immersionTypes)
        {
            double refractiveIndex = GetRefractiveIndexFromImmersionTypes(immersionTypes);

            // The immersion is converted to a refractive index before the call, so the CSU routine
            // receives a number rather than the enum.
            double opticalSectionDepth = YokogawaCSU.CalculateOpticalSectionDepth(wavelength, objectiveMagnification, numericalAperture, refractiveIndex);

            // Only an exact zero from the CSU routine is treated as failure; any other value,
            // including a negative one, is returned unchanged.
            if (opticalSectionDepth == 0d)
            {
                return OptimalDistanceCalculations.InvalidDistance;
            }

            return opticalSectionDepth;
        }

        /// <summary>
        /// Calculates the optimal distance for VivaTome technology.
        /// </summary>
        /// <param name="wavelength">The sensor wavelength in nm.
        /// <para>Only the emission is important</para>.
        /// </param>
        /// <param name="immersionTypes">The mediums that are used.</param>
        /// <param name="objectiveMagnification">The objective magnification.</param>
        /// <param name="numericalAperture">The numerical aperture of the objective.</param>
        /// <param name="gridFrequency">The grid frequency in lines per millimeter.</param>
        /// <returns>The optimal distance for VivaTome technology in micrometers.</returns>
        public static double GetOptimalDistanceVivaTome(double wavelength, double objectiveMagnification, double numericalAperture, ObjectiveImmersionTypes immersionTypes, double gridFrequency)
        {
            double refractiveIndex = GetRefractiveIndexFromImmersionTypes(immersionTypes);

            double tempOpticalSectionDepth;
            double immersionRefractionIndex;
            // The routine reports success through its bool return, and only the section depth out
            // value is returned from this method.
            var computeResult = VivaTomeOpticalSectionComputation.CalculateDepthFormula(
                wavelength,
                objectiveMagnification,
                numericalAperture,
                refractiveIndex,
                gridFrequency,
                out tempOpticalSectionDepth,
                out immersionRefractionIndex);

            // If the computation fails, the out value is ignored and positive infinity is
            // returned.
            if (!computeResult)
            {
                return OptimalDistanceCalculations.InvalidDistance;
            }

            return tempOpticalSectionDepth;
        }

        /// <summary>
        /// Calculates the optimal distance for ApoTome technology.
        /// </summary>
        /// <param name="wavelength">The sensor wavelength in nm.
        /// <para>For calculating the optimal distance, only the emission wavelength is important</para>.
        /// </param>
        /// <param name="immersionTypes">The mediums that are used.</param>
        /// <param name="objectiveMagnification">The objective magnification.</param>
        /// <param name="standMagnification">The stand magnification.</param>
        /// <param name="numericalAperture">The numerical aperture of the objective.</param>
        /// <param name="gridLinesPerMillimeter">The grid frequency in lines per millimeter.</param>
        /// <returns>The optimal distance for ApoTome Technology in micrometers.</returns>
        public static double GetOptimalDistanceApotome(double wavelength, double objectiveMagnification, double standMagnification, double numericalAperture, ObjectiveImmersionTypes immersionTypes, double gridLinesPerMillimeter)
        {
            double refractiveIndex = GetRefractiveIndexFromImmersionTypes(immersionTypes);

            double tempOpticalSectionDepth;
            double tempGridPeriod;
            // The argument order here differs from the other helpers, with the refractive index
            // second and aperture third, so it must be kept in step with DepthFormula's signature.
            bool computeResult = ApoTomeUtilities.DepthFormula(
                wavelength,
                refractiveIndex,
                numericalAperture,
                objectiveMagnification,
                standMagnification,
                gridLinesPerMillimeter,
                out tempGridPeriod,
                out tempOpticalSectionDepth);

            // A false result maps to positive infinity, and the grid period out value is not
            // passed on.
            if (!computeResult)
            {
                return OptimalDistanceCalculations.InvalidDistance;
            }

            return tempOpticalSectionDepth;
        }

        /// <summary>
        /// Gets the refractive index from the objective immersion.
        /// </summary>
        /// <param name="immersionTypes">The immersion configured in the objective.</param>
        /// <returns>The refractive index, e.g. 'Water' returns 1.33.
        /// <para>If no immersion specified, the method will return 1</para>.
        /// </returns>
        public static double GetRefractiveIndexFromImmersionTypes(ObjectiveImmersionTypes immersionTypes)
        {
            // Any value other than exactly Air, Glycerol, Oil or Water keeps the 1.0 default; Air
            // is given 1.000293 rather than 1.0.
            double refractiveIndex = 1.0;
            if (immersionTypes == ObjectiveImmersionTypes.Air)
            {
                refractiveIndex = 1.000293;
            }
            else if (immersionTypes == ObjectiveImmersionTypes.Glycerine)
            {
                refractiveIndex = 1.47;
            }
            else if (immersionTypes == ObjectiveImmersionTypes.Oil)
            {
                refractiveIndex = 1.518;
            }
            else if (immersionTypes == ObjectiveImmersionTypes.Water)
            {
                refractiveIndex = 1.33;
            }

            return refractiveIndex;
        }
    }
}

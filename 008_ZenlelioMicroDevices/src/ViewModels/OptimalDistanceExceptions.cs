/*
 * Builds a fresh OptimalDistanceException for each failure case the calculation reports. Each
 * method looks up its message from Localizer.Instance by a resource key, passes English text
 * alongside, and sets Id to a fixed string equal to the method name. Because the Id does not
 * depend on the message language, code that catches these exceptions can tell the cases apart by
 * Id. Every call returns a new instance, so callers may change the returned object without
 * affecting later calls.
 */
namespace Zenlelio.Micro.Devices.ViewModels
{
    /// <summary>
    /// Factory class to create initialized exceptions for calculating the optimal distance.
    /// </summary>
    public static class OptimalDistanceExceptions
    {
        /// <summary>
        /// Gets an exception indicating that the microscope has not eyepiece alive.
        /// </summary>
        /// <returns>An exception indicating that the microscope has a missing eyepiece.</returns>
        public static OptimalDistanceException MissingStereoEyepiece()
        {
            // Thrown by the stereo path when the eyepiece wrapper is missing or reports that it is
            // not alive.
            var msg = Localizer.Instance.GetString("OptimalDistanceExceptions_MissingStereoEyepiece", "Stereo microscope has no eye piece configured or eye piece is not alive.");
            // Id is assigned through an object initializer after construction, because none of the
            // exception's constructors take it.
            return new OptimalDistanceException(msg) { Id = "MissingStereoEyepiece" };
        }

        /// <summary>
        /// Gets an exception indicating that the experiment does not contain a hardware experiment.
        /// </summary>
        /// <returns>An exception indicating that the experiment does not contain a hardware experiment.</returns>
        public static OptimalDistanceException MissingHardwareExperiment()
        {
            var msg = Localizer.Instance.GetString("OptimalDistanceExceptions_MissingHardwareExperiment", "Missing hardware experiment.");
            return new OptimalDistanceException(msg) { Id = "MissingHardwareExperiment" };
        }

        /// <summary>
        /// Gets an exception indicating that the experiment does not contain an acquisition block.
        /// </summary>
        /// <returns>An exception indicating that the experiment does not contain an acquisition block.</returns>
        public static OptimalDistanceException MissingAcquisitionBlock()
        {
            var msg = Localizer.Instance.GetString("OptimalDistanceExceptions_MissingAcquisitionBlock", "The experiment does not contain an acquisition block.");
            return new OptimalDistanceException(msg) { Id = "MissingAcquisitionBlock" };
        }

        /// <summary>
        /// Gets an exception indicating that the microscope has not objective changer alive.
        /// </summary>
        /// <returns>An exception indicating that the microscope has a missing objective changer.</returns>
        public static OptimalDistanceException MissingObjectiveChanger()
        {
            // Thrown first by GetOptimalDistanceInternal, before the objective or stand is looked
            // at.
            var msg = Localizer.Instance.GetString("OptimalDistanceExceptions_MissingObjectiveChanger", "Microscope has no objective changer or objective changer is not alive.");
            return new OptimalDistanceException(msg) { Id = "MissingObjectiveChanger" };
        }

        /// <summary>
        /// Gets an exception indicating that no objective is configured.
        /// </summary>
        /// <returns>An exception indicating that no objective is configured.</returns>
        public static OptimalDistanceException MissingObjective()
        {
            // Raised when the changer's current item is null or is not an ObjectiveConfiguration.
            var msg = Localizer.Instance.GetString("OptimalDistanceExceptions_MissingObjective", "No objective is configured.");
            return new OptimalDistanceException(msg) { Id = "MissingObjective" };
        }

        /// <summary>
        /// Gets an exception indicating that no valid magnification is available.
        /// </summary>
        /// <returns>An exception indicating that the current objective has no magnification information.</returns>
        public static OptimalDistanceException InvalidMagnification()
        {
            var msg = Localizer.Instance.GetString("OptimalDistanceExceptions_InvalidMagnification", "The current objective has no valid magnification information.");
            return new OptimalDistanceException(msg) { Id = "InvalidMagnification" };
        }

        /// <summary>
        /// Gets an exception indicating that no valid numerical aperture is available.
        /// </summary>
        /// <returns>An exception indicating that the current objective has no numerical aperture information.</returns>
        public static OptimalDistanceException InvalidNumericalAperture()
        {
            var msg = Localizer.Instance.GetString("OptimalDistanceExceptions_InvalidNumericalAperture", "The current objective has no valid numerical aperture information.");
            return new OptimalDistanceException(msg) { Id = "InvalidNumericalAperture" };
        }

        /// <summary>
        /// Gets an exception indicating that no valid focus depth is available.
        /// </summary>
        /// <returns>An exception indicating that no valid focus depth is available.</returns>
        public static OptimalDistanceException InvalidStereoDepthOfField()
        {
            // Raised when the eyepiece's DepthOfField is zero, negative, NaN or infinite.
            var msg = Localizer.Instance.GetString("OptimalDistanceExceptions_InvalidStereoDepthOfField", "Eyepiece of stereo microscope has invalid depth of field.");
            return new OptimalDistanceException(msg) { Id = "InvalidStereoDepthOfField" };
        }
    }
}

namespace Zenlelio.Micro
{
    public enum ParameterStatus
    {
        /// <summary>
        /// Unknown is 0 and therefore the default status of an unset field.
        /// </summary>
        Unknown,
        Pending,
        Valid,
        SuperValid,
        /// <summary>
        /// Asks a component for all of its parameters (the hardware manager after initialization).
        /// </summary>
        Full,
        /// <summary>
        /// A parameter that could not be read or applied.
        /// </summary>
        Failed,
        /// <summary>
        /// A value that the software itself corrected (e.g. clamped into the device's range), not the user.
        /// </summary>
        InternallyChanged,
        /// <summary>
        /// A value that the user set in a stored setting: it is not synchronized with the device (AcquisitionModeSetup's detector parameters).
        /// </summary>
        ManuallyLocked,
    }
}

namespace Zenlelio.Micro
{
    /// <summary>
    /// Defines the illumination type.
    ///
    /// This enum is based on the device type DT_Illumination off ZEN classic.
    /// </summary>
    public enum IlluminationType
    {
        /// <summary>
        /// No illumination.
        /// </summary>
        None = 0,

        /// <summary>
        /// Reflected illumination.
        /// </summary>
        Reflected = 1,

        /// <summary>
        /// Transmitted illumination.
        /// </summary>
        Transmitted = 2,

        /// <summary>
        /// Fluorescence illumination.
        /// </summary>
        Fluorescence = 3,

        /// <summary>
        /// Preview Reflected.
        /// </summary>
        PreviewReflected = 4,

        /// <summary>
        /// Preview Transmitted.
        /// </summary>
        PreviewTransmitted = 5,
        // Names that callers of another version use: they act as the default
        TransmittedLightDifferentialInterferenceContrast,
        Reflector,
    }
}

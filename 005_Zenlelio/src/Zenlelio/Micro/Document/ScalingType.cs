namespace Zenlelio.Micro.Document
{
    /// <summary>
    /// Type of Scaling
    /// </summary>
    public enum ScalingType
    {
        /// <summary>
        /// Origin of a scaling value; Theoretic is the default.
        /// </summary>
        Theoretic,
        Measured,
        Derived,
        Calibrated,
        // Names that the scaling screens (017) use: the display kinds, and the long names of the above
        Pixel,
        Objective,
        Instrument,
    }
}

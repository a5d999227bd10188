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
        Calibrated
    }
}

namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// The quality of calculation.
    /// </summary>
    public enum ZenRegistrationQuality
    {
        /// <summary>
        /// Sets the low quality of calculation.
        /// </summary>
        Low = 0,
 
        /// <summary>
        /// Sets the middle quality of calculation.
        /// </summary>
        Medium = 1,
        
        /// <summary>
        /// Sets the high quality of calculation.
        /// </summary>
        High = 2,

        /// <summary>
        /// Sets the highest quality of calculation.
        /// </summary>
        Highest = 3,
    }
}

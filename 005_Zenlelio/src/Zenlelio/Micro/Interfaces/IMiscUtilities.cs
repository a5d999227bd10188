namespace Zenlelio.Micro.Interfaces
{
    /// <summary>
    /// Provides methods for miscellaneous functionality.
    /// </summary>
    public interface IMiscUtilities
    {
        /// <summary>
        /// Generates the key for an Extended Value Entry (EVE).
        /// </summary>
        /// <returns>
        /// A byte array with the content of the generated key.
        /// </returns>
        byte[] GenKeyForEve();
    }
}

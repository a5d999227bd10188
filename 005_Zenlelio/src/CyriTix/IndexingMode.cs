using Zenlelio.Micro.Diagnostics;

namespace CyriTix
{
    /// <summary>
    /// Mode for indexing the interfaces ICoordinatesInfo, IDataAccess, etc.
    /// </summary>
    public enum IndexingMode
    {
        /// <summary>
        /// Use strictly zero based indexing (just like for arrays).
        /// </summary>
        ZeroBased = 0,

        /// <summary>
        /// Use one based indexing if the index is positive.
        /// so -1 is the last, -2 is the previous to the last, ...
        /// and 1 is the first and 2 the 2nd, etc.
        /// Use zero based indexing if the index is non-negative
        /// </summary>
        OneBased = 1,
        // Names that callers of another version use: they act as the default
        Absolute,
        OneBasedInDocCoordinates,
    }
}

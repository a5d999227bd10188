namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// How the search range of an autofocus is given: around the current focus position, or as
    /// absolute stage positions.
    /// </summary>
    public enum SearchRangeType
    {
        Relative,
        Absolute
    }
}

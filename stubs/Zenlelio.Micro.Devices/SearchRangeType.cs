// Stand-in for the device host's kinds of autofocus search range.
namespace Zenlelio.Micro.Devices
{
    /// <summary>
    /// How the search range of an autofocus is given: around the current focus position, or as
    /// absolute stage positions; the further kinds are those the acquisition screens choose.
    /// </summary>
    public enum SearchRangeType
    {
        Relative,
        Absolute,
        RelativeToSafety,
        RelativeToActual,
        Fixed,
        NearToFar,
        Automatic,
        Mechanical,
        OldSearchRange,
        Search,
        ShortRange
    }
}

// Stand-in for the device host's search strategies of the software autofocus.
namespace Zenlelio.Micro.Devices
{
    /// <summary>
    /// How the software autofocus walks through its search range.
    /// </summary>
    public enum SearchStrategy
    {
        InternalMaximizer,
        LinearScanSearch,
        ExhaustiveSearch,
        AccurateSearch
    }
}

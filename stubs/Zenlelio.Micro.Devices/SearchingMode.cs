// Stand-in for the device host's searching modes of the software autofocus.
namespace Zenlelio.Micro.Devices
{
    /// <summary>
    /// Which sharpness peak the software autofocus stops at.
    /// </summary>
    public enum SearchingMode
    {
        Autofocus,
        FirstMaximum,
        AbsoluteMaximum
    }
}

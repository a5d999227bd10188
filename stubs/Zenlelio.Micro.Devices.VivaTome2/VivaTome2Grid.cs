// Stand-in for the device host's VivaTome 2 grids (structured illumination masks) of its grid changer.
namespace Zenlelio.Micro.Devices.VivaTome2
{
    public enum VivaTome2Grid
    {
        Undefined,
        Bypass,
        LowGrid,
        HighGrid,
        HighThickGrid
    }
}

// Stand-in for the device host's VivaTome 2 depth information element (the optical section thickness reached at one wavelength), as the view model lists it.
namespace Zenlelio.Micro.Devices.VivaTome2
{
    public class VivaTome2DepthInfoElement
    {
    }
}

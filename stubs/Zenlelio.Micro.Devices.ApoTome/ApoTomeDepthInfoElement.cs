// Stand-in for the device host's ApoTome depth information element (the optical section thickness reached at one wavelength), as the view model lists it.
namespace Zenlelio.Micro.Devices.ApoTome
{
    public class ApoTomeDepthInfoElement
    {
    }
}

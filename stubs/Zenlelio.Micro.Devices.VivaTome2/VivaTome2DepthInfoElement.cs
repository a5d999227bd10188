// Stand-in for the device host's VivaTome 2 depth information: the optical section thickness reached at one wavelength.
namespace Zenlelio.Micro.Devices.VivaTome2
{
    public class VivaTome2DepthInfoElement
    {
        public double Wavelength { get; set; }

        public double Depth { get; set; }
    }
}

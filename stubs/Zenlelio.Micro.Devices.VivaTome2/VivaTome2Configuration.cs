// Stand-in for the device host's VivaTome 2 configuration: the grids its grid changer carries.
namespace Zenlelio.Micro.Devices.VivaTome2
{
    public class VivaTome2Configuration : DeviceConfiguration
    {
        public VivaTome2Configuration()
        {
            Grids = new VivaTome2Grid[0];
        }

        public VivaTome2Grid[] Grids { get; set; }
    }
}

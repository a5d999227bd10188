// Stand-in for the device host's ApoTome configuration: its click-stop table and the grids it carries.
namespace Zenlelio.Micro.Devices.ApoTome
{
    public class ApoTomeConfiguration : DeviceConfiguration
    {
        public ApoTomeConfiguration()
        {
            Grids = new ApoTomeGrid[0];
        }

        public ApoTomeClickStopInfo ClickStopInfo { get; set; }

        public ApoTomeGrid[] Grids { get; set; }
    }
}

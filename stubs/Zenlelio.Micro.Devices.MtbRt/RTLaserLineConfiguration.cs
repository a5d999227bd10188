// Stand-in for the device host's configuration of a laser line of a real-time laser port: the line and the id of the laser that feeds it.
namespace Zenlelio.Micro.Devices.MtbRt
{
    public class RTLaserLineConfiguration : LaserLineConfiguration
    {
        /// <summary>
        /// Configuration id of the laser that feeds the line.
        /// </summary>
        public string LaserId { get; set; }
    }
}

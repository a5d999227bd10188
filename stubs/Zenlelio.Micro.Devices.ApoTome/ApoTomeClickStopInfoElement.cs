// Stand-in for the device host's ApoTome click-stop table entry: the zoom positions (click stops) calibrated for one objective magnification.
namespace Zenlelio.Micro.Devices.ApoTome
{
    public class ApoTomeClickStopInfoElement
    {
        public ApoTomeClickStopInfoElement()
        {
            MagPositions = new double[0];
            ZoomPositions = new double[0];
        }

        public double Magnification { get; set; }

        /// <summary>
        /// Total magnification at each click stop.
        /// </summary>
        public double[] MagPositions { get; set; }

        /// <summary>
        /// Zoom position of each click stop.
        /// </summary>
        public double[] ZoomPositions { get; set; }

        /// <summary>
        /// How far the zoom may be from a click stop and still count as on it.
        /// </summary>
        public double Tolerance { get; set; }
    }
}

// Stand-in for the device host's ApoTome configuration: its click-stop table, the grids it carries and their factory full phases.
namespace Zenlelio.Micro.Devices.ApoTome
{
    public class ApoTomeConfiguration : DeviceConfiguration
    {
        public ApoTomeConfiguration()
        {
            Grids = new ApoTomeGrid[0];
            MinImages = 3;
            MaxImages = 15;
        }

        /// <summary> Fewest phase images a structured-illumination frame is computed from (three phases of the grid). </summary>
        public int MinImages { get; set; }

        /// <summary> Most phase images the unit takes for one frame. </summary>
        public int MaxImages { get; set; }

        public ApoTomeClickStopInfo ClickStopInfo { get; set; }

        public ApoTomeGrid[] Grids { get; set; }

        /// <summary> Lines per millimeter of each grid in Grids (same order). </summary>
        public double[] GridLinesPerMillimeter { get; set; } = new double[0];

        /// <summary> How the grid lines lie in the image. </summary>
        public ApoTomeGridOrientation GridOrientation { get; set; }

        /// <summary> Magnification from the grid plane to the camera. </summary>
        public double StandMagnification { get; set; } = 1.0;

        /// <summary> True when the camera is mounted turned by 90° against the grid (the grid lines then lie the other way in the image). </summary>
        public bool Camera90DegreeRotated { get; set; }

        /// <summary> Factory full phase (phase steps per grid period) of each grid in Grids (same order). </summary>
        public double[] FullPhaseFactoryDefault { get; set; } = new double[0];
    }
}

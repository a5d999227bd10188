// Stand-in for the device host's AOTF configuration: the functions of its fibers, its output channels, its filter changer, its six laser lines and whether it can blank.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class AOTFConfiguration : DeviceConfiguration
    {
        public AOTFConfiguration()
        {
            NumberOfOutputChannels = 1;
        }

        public AOTFFunctions Functions { get; set; }

        /// <summary>
        /// Number of laser lines that may be on at the same time.
        /// </summary>
        public int NumberOfOutputChannels { get; set; }

        /// <summary>
        /// The beam splitter changer behind the AOTF; null where there is none.
        /// </summary>
        public ChangerConfiguration FilterChanger { get; set; }

        /// <summary>
        /// The configurations of the six laser lines the AOTF modulates; null where a line is not fitted.
        /// </summary>
        public LaserLineConfiguration LaserLine1 { get; set; }

        public LaserLineConfiguration LaserLine2 { get; set; }

        public LaserLineConfiguration LaserLine3 { get; set; }

        public LaserLineConfiguration LaserLine4 { get; set; }

        public LaserLineConfiguration LaserLine5 { get; set; }

        public LaserLineConfiguration LaserLine6 { get; set; }

        /// <summary>
        /// The AOTF can blank (switch all lines off between exposures) through its controller.
        /// </summary>
        public bool IsBlankingAvailable { get; set; }
    }
}

// Stand-in for the device host's AOTF configuration: the functions of its fibers, its output channels and its filter changer.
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
    }
}

// Stand-in for the device host's element of a contrast changer (a contrast method position of the intermediate tube): its position and names.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class ContrastConfiguration : ChangerElementConfiguration
    {
        /// <summary>
        /// The contrast methods the position offers.
        /// </summary>
        public ContrastTypes ContrastMethods { get; set; }
    }
}

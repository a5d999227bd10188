// Stand-in for the device host's description of a mirror element that sends the light to one successor.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class MirrorConfiguration : ChangerElementConfiguration
    {
        /// <summary>
        /// Primary component id of the successor that the mirror sends the light to.
        /// </summary>
        public string SuccessorId { get; set; }
    }
}

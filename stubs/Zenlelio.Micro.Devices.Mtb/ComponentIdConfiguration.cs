// Stand-in for the device host's description of a changer element that leads to a component (a port direction).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class ComponentIdConfiguration : ChangerElementConfiguration
    {
        /// <summary>
        /// Primary component id of the component that the element leads to.
        /// </summary>
        public string ComponentId { get; set; }
    }
}

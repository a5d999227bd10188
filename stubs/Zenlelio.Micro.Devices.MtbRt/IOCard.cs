// Stand-in for the device host's IO card of a real-time controller: a device under the component id IOCard, with the port modes that trigger actions and IO settings name.
namespace Zenlelio.Micro.Devices.MtbRt
{
    public class IOCard : Device
    {
        public IOCard()
            : base(ComponentIds.IOCard)
        {
        }

        /// <summary>
        /// How a digital port is driven or read: held, inverted, pulsed, or triggered by an edge.
        /// </summary>
        public enum PortMode
        {
            Persistant,
            Inverted,
            Pulse,
            RisingEdge,
            FallingEdge
        }
    }
}

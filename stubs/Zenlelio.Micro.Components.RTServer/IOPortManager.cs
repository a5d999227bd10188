// Stand-in for the real-time server client's port manager: the digital ports of the IO card ("Digital In 1".."Digital In 8", "Digital Out 1".."Digital Out 8"), found by their keys; the ports are simulated (see DigitalPort).
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.Micro.Components.RTServer
{
    public sealed class IOPortManager
    {
        private const int PortsPerDirection = 8;

        private static readonly IOPortManager SharedInstance = new IOPortManager();

        private readonly List<IIOPort> ports = new List<IIOPort>();

        private IOPortManager()
        {
            for (int i = 1; i <= PortsPerDirection; i++)
            {
                ports.Add(new DigitalPort("Digital In " + i, false));
            }

            for (int i = 1; i <= PortsPerDirection; i++)
            {
                ports.Add(new DigitalPort("Digital Out " + i, true));
            }
        }

        public static IOPortManager Instance
        {
            get { return SharedInstance; }
        }

        /// <summary>
        /// Makes the ports ready on first use: the simulated ports are there from the start.
        /// </summary>
        public void AutoInitialize()
        {
        }

        public IList<IIOPort> AvailablePorts
        {
            get { return ports.AsReadOnly(); }
        }

        /// <summary>
        /// The output port with the key; null when there is none.
        /// </summary>
        public IDigitalOutPort GetDigitalOutPort(string portKey)
        {
            return ports.OfType<DigitalPort>().FirstOrDefault(p => p.IsOutput && p.PortKey == portKey);
        }

        /// <summary>
        /// The input port with the key; null when there is none.
        /// </summary>
        public IDigitalInPort GetDigitalInPort(string portKey)
        {
            return ports.OfType<DigitalPort>().FirstOrDefault(p => !p.IsOutput && p.PortKey == portKey);
        }
    }
}

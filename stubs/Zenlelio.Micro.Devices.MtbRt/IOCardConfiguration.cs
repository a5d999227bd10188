// Stand-in for the device host's IO card configuration: the card's name and the labels of its digital and analog ports, one label a port.
using System.Collections.Generic;

namespace Zenlelio.Micro.Devices.MtbRt
{
    public class IOCardConfiguration : DeviceConfiguration
    {
        public IOCardConfiguration()
        {
            DigitalOutLabels = new List<string>();
            DigitalInLabels = new List<string>();
            AnalogOutLabels = new List<string>();
            AnalogInLabels = new List<string>();
        }

        public List<string> DigitalOutLabels { get; private set; }

        public List<string> DigitalInLabels { get; private set; }

        public List<string> AnalogOutLabels { get; private set; }

        public List<string> AnalogInLabels { get; private set; }
    }
}

// Stand-in for the service's MTB real-time IO card component: the IO card of the microscope stand-in, whose labelled digital ports it ties to the ports of the real-time server (input n to "Digital In n", output n to "Digital Out n") and to the card's parameters (DigitalIn<n>; DigitalOutValue<n>, DigitalOutMode<n>, DigitalOutDelay<n>).
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Zenlelio.Micro.Components.Mtb;
using Zenlelio.Micro.Components.RTServer;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.MtbRt;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.Components.MtbRt
{
    public class IOCard : MtbComponent
    {
        public IOCard(string componentId, Zenlelio.Micro.Devices.MtbRt.IOCard card, SubHardwareManager manager)
            : base(componentId, card, manager)
        {
        }

        public new IOCardConfiguration Configuration
        {
            get { return ((Zenlelio.Micro.Devices.MtbRt.IOCard)Device).Configuration; }
        }

        /// <summary>
        /// One entry for each labelled digital input.
        /// </summary>
        public IList<IOPortData> DigitalInPortDatas
        {
            get
            {
                return Labels(Configuration == null ? null : Configuration.DigitalInLabels).Select(l => new IOPortData(
                    IOPortManager.Instance.GetDigitalInPort(Number("Digital In ", l.Key)), l.Value, new Parameter(Number("DigitalIn", l.Key)))).ToList();
            }
        }

        /// <summary>
        /// One entry for each labelled digital output.
        /// </summary>
        public IList<IOPortData> DigitalOutPortDatas
        {
            get
            {
                return Labels(Configuration == null ? null : Configuration.DigitalOutLabels).Select(l => (IOPortData)new DigitalOutPortData(
                    IOPortManager.Instance.GetDigitalOutPort(Number("Digital Out ", l.Key)), l.Value, new Parameter(Number("DigitalOutValue", l.Key)),
                    new Parameter(Number("DigitalOutMode", l.Key)), new Parameter(Number("DigitalOutDelay", l.Key)))).ToList();
            }
        }

        /// <summary>
        /// The port whose value, mode or delay parameter has the name; null for any other name.
        /// </summary>
        public IOPortData GetPortDataFromParameterName(string parameterName)
        {
            foreach (IOPortData data in DigitalOutPortDatas.Concat(DigitalInPortDatas))
            {
                DigitalOutPortData output = data as DigitalOutPortData;
                if (data.ValueParameter.Name == parameterName ||
                    (output != null && (output.ModeParameter.Name == parameterName || output.DelayParameter.Name == parameterName)))
                {
                    return data;
                }
            }

            return null;
        }

        private static IEnumerable<KeyValuePair<int, string>> Labels(IList<string> labels)
        {
            for (int i = 0; labels != null && i < labels.Count; i++)
            {
                yield return new KeyValuePair<int, string>(i + 1, labels[i]);
            }
        }

        private static string Number(string prefix, int number)
        {
            return prefix + number.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A labelled port of the card: the server's port and the card parameter that holds its value.
        /// </summary>
        public class IOPortData
        {
            public IOPortData(IIOPort port, string label, Parameter valueParameter)
            {
                Port = port;
                Label = label;
                ValueParameter = valueParameter;
            }

            public IIOPort Port { get; private set; }

            public string Label { get; private set; }

            public Parameter ValueParameter { get; private set; }
        }

        /// <summary>
        /// A labelled digital output, with the parameters of its mode and delay.
        /// </summary>
        public class DigitalOutPortData : IOPortData
        {
            public DigitalOutPortData(IIOPort port, string label, Parameter valueParameter, Parameter modeParameter, Parameter delayParameter)
                : base(port, label, valueParameter)
            {
                ModeParameter = modeParameter;
                DelayParameter = delayParameter;
            }

            public Parameter ModeParameter { get; private set; }

            public Parameter DelayParameter { get; private set; }
        }
    }
}

// Stand-in for the device host's IO card of a real-time controller: a device under the component id IOCard, with the port modes that trigger actions and IO settings name; its ports are the labels of its configuration, their values the card's parameters.
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Zenlelio.Micro.Devices.MtbRt
{
    public class IOCard : Device
    {
        public IOCard()
            : base(ComponentIds.IOCard)
        {
        }

        /// <summary>
        /// Range of the analog ports in volts.
        /// </summary>
        private const double AnalogMinimum = 0.0;
        private const double AnalogMaximum = 10.0;

        private List<DigitalOutEntry> digitalOuts;
        private List<DigitalInEntry> digitalIns;
        private List<AnalogOutEntry> analogOuts;
        private List<AnalogInEntry> analogIns;

        public new IOCardConfiguration Configuration
        {
            get { return base.Configuration as IOCardConfiguration; }
        }

        /// <summary>
        /// One entry a configured digital output label; the first port is number 1.
        /// </summary>
        public IList<DigitalOutEntry> DigitalOuts
        {
            get { return digitalOuts ?? (digitalOuts = CreateEntries(Configuration.DigitalOutLabels, (n, label) => new DigitalOutEntry(this, n, label))); }
        }

        public IList<DigitalInEntry> DigitalIns
        {
            get { return digitalIns ?? (digitalIns = CreateEntries(Configuration.DigitalInLabels, (n, label) => new DigitalInEntry(this, n, label))); }
        }

        public IList<AnalogOutEntry> AnalogOuts
        {
            get { return analogOuts ?? (analogOuts = CreateEntries(Configuration.AnalogOutLabels, (n, label) => new AnalogOutEntry(this, n, label, AnalogMinimum, AnalogMaximum))); }
        }

        public IList<AnalogInEntry> AnalogIns
        {
            get { return analogIns ?? (analogIns = CreateEntries(Configuration.AnalogInLabels, (n, label) => new AnalogInEntry(this, n, label, AnalogMinimum, AnalogMaximum))); }
        }

        internal bool GetPortValue(string parameterName, bool actual, bool defaultValue)
        {
            bool actualValue = GetParameterValue(ActualParameters, parameterName, defaultValue);
            return actual ? actualValue : GetParameterValue(TargetParameters, parameterName, actualValue);
        }

        internal double GetPortValue(string parameterName, bool actual, double defaultValue)
        {
            double actualValue = GetParameterValue(ActualParameters, parameterName, defaultValue);
            return actual ? actualValue : GetParameterValue(TargetParameters, parameterName, actualValue);
        }

        internal PortMode GetPortValue(string parameterName, bool actual, PortMode defaultValue)
        {
            PortMode mode;
            string actualText = GetParameterValue(ActualParameters, parameterName, null);
            string text = actual ? actualText : GetParameterValue(TargetParameters, parameterName, actualText);
            return text != null && Enum.TryParse(text, out mode) ? mode : defaultValue;
        }

        internal void SetPortValue(string parameterName, string value)
        {
            SetParameterValue(TargetParameters, parameterName, value);
        }

        internal void SetPortValue(string parameterName, double value)
        {
            SetParameterValue(TargetParameters, parameterName, value);
        }

        protected override DeviceConfiguration CreateConfiguration()
        {
            return new IOCardConfiguration();
        }

        /// <summary>
        /// The ports follow the configuration: a new configuration gives new port lists.
        /// </summary>
        protected override void DeviceManagerConfigurationChanged()
        {
            base.DeviceManagerConfigurationChanged();
            digitalOuts = null;
            digitalIns = null;
            analogOuts = null;
            analogIns = null;
            OnPropertyChanged(new PropertyChangedEventArgs("DigitalOuts"));
            OnPropertyChanged(new PropertyChangedEventArgs("DigitalIns"));
            OnPropertyChanged(new PropertyChangedEventArgs("AnalogOuts"));
            OnPropertyChanged(new PropertyChangedEventArgs("AnalogIns"));
        }

        private static List<T> CreateEntries<T>(IList<string> labels, Func<int, string, T> create)
        {
            var entries = new List<T>();
            for (int index = 0; labels != null && index < labels.Count; index++)
            {
                entries.Add(create(index + 1, labels[index]));
            }

            return entries;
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

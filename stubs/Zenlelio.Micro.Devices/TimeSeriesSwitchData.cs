// Stand-in for the device host's payload of a "TimeSeriesSwitch" service request: what a running time series is asked to change (a marker to set or a new interval); it travels with the request as XML.
using System;

namespace Zenlelio.Micro.Devices
{
    public class TimeSeriesSwitchData : IXPersistable
    {
        public enum Mode
        {
            SwitchMarker,
            SwitchInterval,
        }

        public Mode SwitchMode { get; set; }

        /// <summary>
        /// The text of the marker to set.
        /// </summary>
        public string Marker { get; set; }

        /// <summary>
        /// The new interval, in milliseconds.
        /// </summary>
        public double Interval { get; set; }

        public void LoadFromXml(IXStorage st)
        {
            Mode mode;
            SwitchMode = Enum.TryParse(st.GetAttributeValue("SwitchMode", SwitchMode.ToString()), out mode) ? mode : SwitchMode;
            Marker = st.GetAttributeValue("Marker", Marker);
            Interval = st.GetAttributeValue("Interval", Interval);
        }

        public void SaveToXml(IXStorage st)
        {
            st.SetAttributeValue("SwitchMode", SwitchMode.ToString());
            st.SetAttributeValue("Marker", Marker ?? string.Empty);
            st.SetAttributeValue("Interval", Interval);
        }
    }
}

// Stand-in for the device host's payload of a "TimeSeriesSwitch" service request: what a running time series is asked to do (apply a setting with a marker, change the interval, set a marker, jump to a block), with the marker's description, name and colour; it travels with the request as XML.
using System;
using System.Globalization;

namespace Zenlelio.Micro.Devices
{
    public class TimeSeriesSwitchData : IXPersistable
    {
        public enum Mode
        {
            MarkerSetting,
            IntervalSetting,
            Marker,
            Jump,
            SetHardware,
        }

        /// <summary>
        /// The marker colour as ARGB (opaque white until one is set); kept as a number so that the payload
        /// needs no presentation types until the colour is read.
        /// </summary>
        private uint colorArgb = 0xFFFFFFFF;

        public Mode SwitchMode { get; set; }

        /// <summary>
        /// The text of the marker to set.
        /// </summary>
        public string Marker { get; set; }

        /// <summary>
        /// The new interval, in milliseconds.
        /// </summary>
        public double Interval { get; set; }

        /// <summary>
        /// The hardware setting to apply (MarkerSetting).
        /// </summary>
        public ParameterCollectionGroup Setting { get; set; }

        /// <summary>
        /// The index of the experiment block to jump to (Jump).
        /// </summary>
        public int JumpIndex { get; set; }

        /// <summary>
        /// The text the marker shows; empty for the default text of the mode.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The name of the marker.
        /// </summary>
        public string Name { get; set; }

        public System.Windows.Media.Color Color
        {
            get { return System.Windows.Media.Color.FromArgb((byte)(colorArgb >> 24), (byte)(colorArgb >> 16), (byte)(colorArgb >> 8), (byte)colorArgb); }
            set { colorArgb = ((uint)value.A << 24) | ((uint)value.R << 16) | ((uint)value.G << 8) | value.B; }
        }

        public void LoadFromXml(IXStorage st)
        {
            Mode mode;
            SwitchMode = Enum.TryParse(st.GetAttributeValue("SwitchMode", SwitchMode.ToString()), out mode) ? mode : SwitchMode;
            Marker = st.GetAttributeValue("Marker", Marker);
            Interval = st.GetAttributeValue("Interval", Interval);
            JumpIndex = st.GetAttributeValue("JumpIndex", JumpIndex);
            Description = st.GetAttributeValue("Description", Description);
            Name = st.GetAttributeValue("Name", Name);
            uint argb;
            if (uint.TryParse(st.GetAttributeValue("Color", string.Empty), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out argb))
            {
                colorArgb = argb;
            }

            if (st.HasElement("Setting"))
            {
                Setting = new ParameterCollectionGroup();
                Setting.LoadFromXml(st.OpenElement("Setting"));
            }
        }

        public void SaveToXml(IXStorage st)
        {
            st.SetAttributeValue("SwitchMode", SwitchMode.ToString());
            st.SetAttributeValue("Marker", Marker ?? string.Empty);
            st.SetAttributeValue("Interval", Interval);
            st.SetAttributeValue("JumpIndex", JumpIndex);
            st.SetAttributeValue("Description", Description ?? string.Empty);
            st.SetAttributeValue("Name", Name ?? string.Empty);
            st.SetAttributeValue("Color", colorArgb.ToString("X8", CultureInfo.InvariantCulture));
            if (Setting != null)
            {
                Setting.SaveToXml(st.OpenElement("Setting"));
            }
        }
    }
}

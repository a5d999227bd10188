/*
 * An event marker of a running experiment that the experiment's metadata helper sends to its
 * clients under the id "MarkerInformation" (the live acquisition draws it on the time line): the
 * kind of marker, its text, when it happened (UTC), its name and its color. Marker kinds that
 * callers name differently stand for the same value (e.g. Focus and FocusActions).
 */
using System;
using System.Globalization;
using System.Windows.Media;

namespace Zenlelio.Micro.Devices
{
    public class MarkerInformationData : IXPersistable
    {
        public enum MarkerType
        {
            Unknown = 0,
            Info,
            Bleaching,
            IncubationRecording,
            LinkamRecording,
            UserMarker,
            UserSetting,
            FocusActions,
            ExecutionInformation,
            DigitalInput,
            SetInterval,
            JumpToBlock,
            MarkerBegin,
            EventMarker,
            TriggerMarker
        }

        public MarkerInformationData()
        {
            Description = string.Empty;
            Name = string.Empty;
            Color = Colors.White;
        }

        public MarkerInformationData(MarkerType type, string description, DateTime date, string name, Color color)
        {
            Type = type;
            Description = description ?? string.Empty;
            Date = date;
            Name = name ?? string.Empty;
            Color = color;
        }

        public MarkerType Type { get; set; }

        public string Description { get; set; }

        public DateTime Date { get; set; }

        public string Name { get; set; }

        public Color Color { get; set; }

        public void SaveToXml(IXStorage st)
        {
            st.SetElementValue("Type", Type.ToString());
            st.SetElementValue("Description", Description ?? string.Empty);
            st.SetElementValue("Date", Date.ToString("o", CultureInfo.InvariantCulture));
            st.SetElementValue("Name", Name ?? string.Empty);
            st.SetElementValue("Color", Color.ToString(CultureInfo.InvariantCulture));
        }

        public void LoadFromXml(IXStorage st)
        {
            MarkerType type;
            Type = Enum.TryParse(st.GetElementValue("Type", string.Empty), out type) ? type : MarkerType.Unknown;
            Description = st.GetElementValue("Description", string.Empty);
            DateTime date;
            Date = DateTime.TryParse(st.GetElementValue("Date", string.Empty), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out date) ? date : DateTime.MinValue;
            Name = st.GetElementValue("Name", string.Empty);
            string color = st.GetElementValue("Color", string.Empty);
            Color = string.IsNullOrEmpty(color) ? Colors.White : (Color)ColorConverter.ConvertFromString(color);
        }
    }
}

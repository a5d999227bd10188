// Stand-in for the device host's parameters of a hardware autofocus: reads and writes them as target parameters of its device.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Devices.Mtb
{
    public class HardwareAutofocusParameters : INotifyPropertyChanged, IXPersistable
    {
        private Func<string, string> read;
        private Action<string, string> write;

        public HardwareAutofocusParameters(Func<string, string> read, Action<string, string> write)
        {
            this.read = read;
            this.write = (name, value) => { write(name, value); PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name)); };
        }

        /// <summary>
        /// Parameters kept with an experiment's focus setup: the values are held here, not on a device.
        /// </summary>
        public HardwareAutofocusParameters()
            : this(null, null)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            read = name => values.TryGetValue(name, out string value) ? value : null;
            write = (name, value) => { values[name] = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name)); };
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A setup-held copy of these values.
        /// </summary>
        public HardwareAutofocusParameters Clone()
        {
            HardwareAutofocusParameters result = new HardwareAutofocusParameters();
            result.Period = Period;
            result.MountingAngle = MountingAngle;
            result.OperationMode = OperationMode;
            result.SpecimenType = SpecimenType;
            return result;
        }

        void IXPersistable.LoadFromXml(IXStorage st)
        {
            Period = st.GetElementValue("Period", Period);
            MountingAngle = st.GetElementValue("MountingAngle", MountingAngle);
            OperationMode = Parse(st.GetElementValue("OperationMode", null), OperationMode);
            SpecimenType = Parse(st.GetElementValue("SpecimenType", null), SpecimenType);
        }

        void IXPersistable.SaveToXml(IXStorage st)
        {
            st.AddElementValue("Period", Period);
            st.AddElementValue("MountingAngle", MountingAngle);
            st.AddElementValue("OperationMode", OperationMode.ToString());
            st.AddElementValue("SpecimenType", SpecimenType.ToString());
        }

        /// <summary>
        /// Period of the periodic autofocus in seconds.
        /// </summary>
        public double Period
        {
            get { return PropertyConverter.GetDoubleFromInvariantString(read("Period"), 0.0); }
            set { write("Period", PropertyConverter.GetInvariantStringFromDouble(value)); }
        }

        /// <summary>
        /// Angle at which the autofocus is mounted, in degrees.
        /// </summary>
        public double MountingAngle
        {
            get { return PropertyConverter.GetDoubleFromInvariantString(read("MountingAngle"), 0.0); }
            set { write("MountingAngle", PropertyConverter.GetInvariantStringFromDouble(value)); }
        }

        public AutofocusOperationMode OperationMode
        {
            get { return Parse(read("OperationMode"), AutofocusOperationMode.Balanced); }
            set { write("OperationMode", value.ToString()); }
        }

        public AutofocusSpecimenType SpecimenType
        {
            get { return Parse(read("SpecimenType"), AutofocusSpecimenType.Diffuse); }
            set { write("SpecimenType", value.ToString()); }
        }

        private static T Parse<T>(string text, T defaultValue) where T : struct
        {
            T value;
            return text != null && Enum.TryParse(text, out value) ? value : defaultValue;
        }
    }
}

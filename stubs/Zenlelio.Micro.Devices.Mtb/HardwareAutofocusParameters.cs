// Stand-in for the device host's parameters of a hardware autofocus: reads and writes them as target parameters of its device.
using System;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Devices.Mtb
{
    public class HardwareAutofocusParameters
    {
        private readonly Func<string, string> read;
        private readonly Action<string, string> write;

        public HardwareAutofocusParameters(Func<string, string> read, Action<string, string> write)
        {
            this.read = read;
            this.write = write;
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

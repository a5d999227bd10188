// Stand-in for the device host's lamp (halogen, LED, fluorescence lamp): keeps the intensity and mode it is sent to.
using System;

namespace Zenlelio.Micro.Devices.Mtb
{
    public class Lamp : LightPathDevice
    {
        public Lamp()
        {
        }

        public Lamp(ComponentId componentId)
            : base(componentId)
        {
        }

        public new LampConfiguration Configuration
        {
            get { return base.Configuration as LampConfiguration; }
            set { base.Configuration = value; }
        }

        /// <summary>
        /// Target intensity, in the unit of the configuration; reached on Apply.
        /// </summary>
        public double Intensity
        {
            get { return GetParameterValue(TargetParameters, "Intensity", ActualIntensity); }
            set { SetParameterValue(TargetParameters, "Intensity", value); }
        }

        public double ActualIntensity
        {
            get { return GetParameterValue(ActualParameters, "Intensity", 0.0); }
        }

        /// <summary>
        /// Target mode, kept as the mode's name; reached on Apply.
        /// </summary>
        public LampMode LampMode
        {
            get { return ParseMode(GetParameterValue(TargetParameters, "LampMode", null), ActualLampMode); }
            set { SetParameterValue(TargetParameters, "LampMode", value.ToString()); }
        }

        public LampMode ActualLampMode
        {
            get { return ParseMode(GetParameterValue(ActualParameters, "LampMode", null), LampMode.Off); }
        }

        /// <summary>
        /// The lamp gives light in every mode but Off and Standby.
        /// </summary>
        public bool ActualLampActive
        {
            get { return ActualLampMode != LampMode.Off && ActualLampMode != LampMode.Standby; }
        }

        protected override DeviceConfiguration CreateConfiguration()
        {
            return new LampConfiguration();
        }

        private static LampMode ParseMode(string text, LampMode defaultValue)
        {
            LampMode mode;
            return text != null && Enum.TryParse(text, out mode) ? mode : defaultValue;
        }
    }
}

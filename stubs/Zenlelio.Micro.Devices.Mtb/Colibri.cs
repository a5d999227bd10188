// Stand-in for the device host's LED light source (four LED modules and the shutter of an external lamp on the reflected light path): keeps the LED states, intensities, lamp mode and shutter state it is sent to.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class Colibri : LightPathDevice
    {
        /// <summary>
        /// Name of the lamp mode parameter (LampMode).
        /// </summary>
        public const string ParameterLampMode = "LampMode";

        public Colibri()
        {
        }

        public Colibri(ComponentId componentId)
            : base(componentId)
        {
        }

        public new ColibriConfiguration Configuration
        {
            get { return base.Configuration as ColibriConfiguration; }
        }

        public bool IsLED1Enabled
        {
            get { return GetParameterValue(TargetParameters, "IsLED1Enabled", ActualIsLED1Enabled); }
            set { SetParameterValue(TargetParameters, "IsLED1Enabled", value); }
        }

        public bool ActualIsLED1Enabled
        {
            get { return GetParameterValue(ActualParameters, "IsLED1Enabled", false); }
        }

        /// <summary>
        /// Intensity of LED 1 in percent.
        /// </summary>
        public double LED1Intensity
        {
            get { return GetParameterValue(TargetParameters, "LED1Intensity", ActualLED1Intensity); }
            set { SetParameterValue(TargetParameters, "LED1Intensity", value); }
        }

        public double ActualLED1Intensity
        {
            get { return GetParameterValue(ActualParameters, "LED1Intensity", 0.0); }
        }

        public bool IsLED2Enabled
        {
            get { return GetParameterValue(TargetParameters, "IsLED2Enabled", ActualIsLED2Enabled); }
            set { SetParameterValue(TargetParameters, "IsLED2Enabled", value); }
        }

        public bool ActualIsLED2Enabled
        {
            get { return GetParameterValue(ActualParameters, "IsLED2Enabled", false); }
        }

        /// <summary>
        /// Intensity of LED 2 in percent.
        /// </summary>
        public double LED2Intensity
        {
            get { return GetParameterValue(TargetParameters, "LED2Intensity", ActualLED2Intensity); }
            set { SetParameterValue(TargetParameters, "LED2Intensity", value); }
        }

        public double ActualLED2Intensity
        {
            get { return GetParameterValue(ActualParameters, "LED2Intensity", 0.0); }
        }

        public bool IsLED3Enabled
        {
            get { return GetParameterValue(TargetParameters, "IsLED3Enabled", ActualIsLED3Enabled); }
            set { SetParameterValue(TargetParameters, "IsLED3Enabled", value); }
        }

        public bool ActualIsLED3Enabled
        {
            get { return GetParameterValue(ActualParameters, "IsLED3Enabled", false); }
        }

        /// <summary>
        /// Intensity of LED 3 in percent.
        /// </summary>
        public double LED3Intensity
        {
            get { return GetParameterValue(TargetParameters, "LED3Intensity", ActualLED3Intensity); }
            set { SetParameterValue(TargetParameters, "LED3Intensity", value); }
        }

        public double ActualLED3Intensity
        {
            get { return GetParameterValue(ActualParameters, "LED3Intensity", 0.0); }
        }

        public bool IsLED4Enabled
        {
            get { return GetParameterValue(TargetParameters, "IsLED4Enabled", ActualIsLED4Enabled); }
            set { SetParameterValue(TargetParameters, "IsLED4Enabled", value); }
        }

        public bool ActualIsLED4Enabled
        {
            get { return GetParameterValue(ActualParameters, "IsLED4Enabled", false); }
        }

        /// <summary>
        /// Intensity of LED 4 in percent.
        /// </summary>
        public double LED4Intensity
        {
            get { return GetParameterValue(TargetParameters, "LED4Intensity", ActualLED4Intensity); }
            set { SetParameterValue(TargetParameters, "LED4Intensity", value); }
        }

        public double ActualLED4Intensity
        {
            get { return GetParameterValue(ActualParameters, "LED4Intensity", 0.0); }
        }

        /// <summary>
        /// How the LEDs are switched: by the software, gated by a trigger or from an external lamp.
        /// </summary>
        public ColibriMode LampMode
        {
            get { return GetMode(GetParameterValue(TargetParameters, "LampMode", null), ActualLampMode); }
            set { SetParameterValue(TargetParameters, "LampMode", value.ToString()); }
        }

        public ColibriMode ActualLampMode
        {
            get { return GetMode(GetParameterValue(ActualParameters, "LampMode", null), ColibriMode.LampMode); }
        }

        /// <summary>
        /// The shutter in front of an external lamp is closed.
        /// </summary>
        public bool IsClosed
        {
            get { return GetParameterValue(TargetParameters, "IsClosed", ActualIsClosed); }
            set { SetParameterValue(TargetParameters, "IsClosed", value); }
        }

        public bool ActualIsClosed
        {
            get { return GetParameterValue(ActualParameters, "IsClosed", true); }
        }

        protected override DeviceConfiguration CreateConfiguration()
        {
            return new ColibriConfiguration();
        }

        private static ColibriMode GetMode(string text, ColibriMode defaultValue)
        {
            ColibriMode mode;
            return text != null && System.Enum.TryParse(text, out mode) ? mode : defaultValue;
        }
    }
}

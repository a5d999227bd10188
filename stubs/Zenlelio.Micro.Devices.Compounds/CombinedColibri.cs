// Stand-in for the device host's combined LED light source (two Colibri units on one light path, seven LEDs): keeps the LED states, intensities, lamp mode and shutter state it is sent to.
using Zenlelio.Micro.Devices.Mtb;

namespace Zenlelio.Micro.Devices.Compounds
{
    public class CombinedColibri : LightPathDevice
    {
        public CombinedColibri()
        {
        }

        public CombinedColibri(ComponentId componentId)
            : base(componentId)
        {
        }

        public new CombinedColibriConfiguration Configuration
        {
            get { return base.Configuration as CombinedColibriConfiguration; }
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

        public bool IsLED1_2Enabled
        {
            get { return GetParameterValue(TargetParameters, "IsLED1_2Enabled", ActualIsLED1_2Enabled); }
            set { SetParameterValue(TargetParameters, "IsLED1_2Enabled", value); }
        }

        public bool ActualIsLED1_2Enabled
        {
            get { return GetParameterValue(ActualParameters, "IsLED1_2Enabled", false); }
        }

        /// <summary>
        /// Intensity of LED 1 (second unit) 2 in percent.
        /// </summary>
        public double LED1_2Intensity
        {
            get { return GetParameterValue(TargetParameters, "LED1_2Intensity", ActualLED1_2Intensity); }
            set { SetParameterValue(TargetParameters, "LED1_2Intensity", value); }
        }

        public double ActualLED1_2Intensity
        {
            get { return GetParameterValue(ActualParameters, "LED1_2Intensity", 0.0); }
        }

        public bool IsLED2_2Enabled
        {
            get { return GetParameterValue(TargetParameters, "IsLED2_2Enabled", ActualIsLED2_2Enabled); }
            set { SetParameterValue(TargetParameters, "IsLED2_2Enabled", value); }
        }

        public bool ActualIsLED2_2Enabled
        {
            get { return GetParameterValue(ActualParameters, "IsLED2_2Enabled", false); }
        }

        /// <summary>
        /// Intensity of LED 2 (second unit) 2 in percent.
        /// </summary>
        public double LED2_2Intensity
        {
            get { return GetParameterValue(TargetParameters, "LED2_2Intensity", ActualLED2_2Intensity); }
            set { SetParameterValue(TargetParameters, "LED2_2Intensity", value); }
        }

        public double ActualLED2_2Intensity
        {
            get { return GetParameterValue(ActualParameters, "LED2_2Intensity", 0.0); }
        }

        public bool IsLED3_2Enabled
        {
            get { return GetParameterValue(TargetParameters, "IsLED3_2Enabled", ActualIsLED3_2Enabled); }
            set { SetParameterValue(TargetParameters, "IsLED3_2Enabled", value); }
        }

        public bool ActualIsLED3_2Enabled
        {
            get { return GetParameterValue(ActualParameters, "IsLED3_2Enabled", false); }
        }

        /// <summary>
        /// Intensity of LED 3 (second unit) 2 in percent.
        /// </summary>
        public double LED3_2Intensity
        {
            get { return GetParameterValue(TargetParameters, "LED3_2Intensity", ActualLED3_2Intensity); }
            set { SetParameterValue(TargetParameters, "LED3_2Intensity", value); }
        }

        public double ActualLED3_2Intensity
        {
            get { return GetParameterValue(ActualParameters, "LED3_2Intensity", 0.0); }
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
            return new CombinedColibriConfiguration();
        }

        private static ColibriMode GetMode(string text, ColibriMode defaultValue)
        {
            ColibriMode mode;
            return text != null && System.Enum.TryParse(text, out mode) ? mode : defaultValue;
        }
    }
}

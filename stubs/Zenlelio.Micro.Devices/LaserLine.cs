// Stand-in for the device host's laser line (one wavelength of a laser or AOTF): keeps the switch state and intensity it is sent to.
namespace Zenlelio.Micro.Devices
{
    public class LaserLine : LightPathDevice
    {
        public LaserLine()
        {
        }

        public LaserLine(ComponentId componentId)
            : base(componentId)
        {
        }

        public new LaserLineConfiguration Configuration
        {
            get { return base.Configuration as LaserLineConfiguration; }
            set { base.Configuration = value; }
        }

        /// <summary>
        /// Target switch state; reached on Apply.
        /// </summary>
        public bool IsEnabled
        {
            get { return GetParameterValue(TargetParameters, "IsEnabled", ActualIsEnabled); }
            set { SetParameterValue(TargetParameters, "IsEnabled", value); }
        }

        public bool ActualIsEnabled
        {
            get { return GetParameterValue(ActualParameters, "IsEnabled", false); }
        }

        /// <summary>
        /// Target intensity in percent; reached on Apply.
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
        /// A line can be switched on while it is there and not broken.
        /// </summary>
        public bool ActualCanSwitchOn
        {
            get { return Configuration != null && Configuration.IsAvailable && !Configuration.IsBroken; }
        }

        protected override DeviceConfiguration CreateConfiguration()
        {
            return new LaserLineConfiguration();
        }
    }
}

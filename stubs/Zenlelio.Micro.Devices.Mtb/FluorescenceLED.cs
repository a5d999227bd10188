// Stand-in for the device host's fluorescence LED of the stand: keeps the values it is sent to.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class FluorescenceLED : LightPathDevice
    {
        public FluorescenceLED()
        {
        }

        public FluorescenceLED(ComponentId componentId)
            : base(componentId)
        {
        }

        public new LEDConfiguration Configuration
        {
            get { return base.Configuration as LEDConfiguration; }
        }

        public bool IsEnabled
        {
            get { return GetParameterValue(TargetParameters, "IsEnabled", ActualIsEnabled); }
            set { SetParameterValue(TargetParameters, "IsEnabled", value); }
        }

        public bool ActualIsEnabled
        {
            get { return GetParameterValue(ActualParameters, "IsEnabled", false); }
        }

        public double Intensity
        {
            get { return GetParameterValue(TargetParameters, "Intensity", ActualIntensity); }
            set { SetParameterValue(TargetParameters, "Intensity", value); }
        }

        public double ActualIntensity
        {
            get { return GetParameterValue(ActualParameters, "Intensity", 0.0); }
        }

        protected override DeviceConfiguration CreateConfiguration()
        {
            return new LEDConfiguration();
        }
    }
}

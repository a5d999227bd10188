// Stand-in for the device host's fluorescence lamp (HXP, X-Cite...): keeps the intensity and level it is sent to; the stand-in needs no warm-up.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class FluorescenceLamp : LightPathDevice
    {
        public FluorescenceLamp()
        {
        }

        public FluorescenceLamp(ComponentId componentId)
            : base(componentId)
        {
        }

        public new FluorescenceLampConfiguration Configuration
        {
            get { return base.Configuration as FluorescenceLampConfiguration; }
            set { base.Configuration = value; }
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

        /// <summary>
        /// Target intensity level (0 off, 1, 2); reached on Apply.
        /// </summary>
        public int Level
        {
            get { return GetParameterValue(TargetParameters, "Level", GetParameterValue(ActualParameters, "Level", 0)); }
            set { SetParameterValue(TargetParameters, "Level", value); }
        }

        public bool ActualIsWarmingUp
        {
            get { return false; }
        }

        protected override DeviceConfiguration CreateConfiguration()
        {
            return new FluorescenceLampConfiguration();
        }
    }
}

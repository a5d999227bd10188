// Stand-in for the device host's laser of a real-time laser bench: keeps the switch state it is sent to.
namespace Zenlelio.Micro.Devices.MtbRt
{
    public class Laser : LightPathDevice
    {
        public Laser()
        {
        }

        public Laser(ComponentId componentId)
            : base(componentId)
        {
        }

        public new RTLaserConfiguration Configuration
        {
            get { return base.Configuration as RTLaserConfiguration; }
            set { base.Configuration = value; }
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

        protected override DeviceConfiguration CreateConfiguration()
        {
            return new RTLaserConfiguration();
        }
    }
}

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

        /// <summary>
        /// Requested wavelength in nm; a fixed laser stays at its configured wavelength.
        /// </summary>
        public int Wavelength
        {
            get { return GetParameterValue(TargetParameters, "Wavelength", ActualWavelength); }
            set { SetParameterValue(TargetParameters, "Wavelength", value); }
        }

        public int ActualWavelength
        {
            get { return GetParameterValue(ActualParameters, "Wavelength", Configuration != null ? (int)Configuration.Wavelength : 0); }
        }

        /// <summary>
        /// The simulated laser is ready at once after it is switched on.
        /// </summary>
        public bool ActualIsWarmingUp
        {
            get { return GetParameterValue(ActualParameters, "IsWarmingUp", false); }
        }

        protected override DeviceConfiguration CreateConfiguration()
        {
            return new RTLaserConfiguration();
        }
    }
}

// Stand-in for the device host's spinning disk of a Yokogawa CSU: keeps the exposure time, sync and rotation switches it is sent to; a running disk turns at its nominal speed and counts as synced.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class YokogawaCSUSpinningDisk : LightPathDevice
    {
        /// <summary>
        /// Speed of a running disk in rpm.
        /// </summary>
        private const double NominalRotationSpeed = 5000.0;

        public YokogawaCSUSpinningDisk()
            : base(ComponentIds.CSUSpinningDisk)
        {
        }

        public YokogawaCSUSpinningDisk(ComponentId componentId)
            : base(componentId)
        {
        }

        public new SpinningDiskConfiguration Configuration
        {
            get { return base.Configuration as SpinningDiskConfiguration; }
            set { base.Configuration = value; }
        }

        /// <summary>
        /// Exposure time in ms that the disk syncs to; reached on Apply.
        /// </summary>
        public double ExposureTime
        {
            get { return GetParameterValue(TargetParameters, "ExposureTime", ActualExposureTime); }
            set { SetParameterValue(TargetParameters, "ExposureTime", value); }
        }

        public double ActualExposureTime
        {
            get { return GetParameterValue(ActualParameters, "ExposureTime", 0.0); }
        }

        public bool IsAutoSync
        {
            get { return GetParameterValue(TargetParameters, "IsAutoSync", ActualIsAutoSync); }
            set { SetParameterValue(TargetParameters, "IsAutoSync", value); }
        }

        public bool ActualIsAutoSync
        {
            get { return GetParameterValue(ActualParameters, "IsAutoSync", false); }
        }

        public bool IsRotationOff
        {
            get { return GetParameterValue(TargetParameters, "IsRotationOff", ActualIsRotationOff); }
            set { SetParameterValue(TargetParameters, "IsRotationOff", value); }
        }

        public bool ActualIsRotationOff
        {
            get { return GetParameterValue(ActualParameters, "IsRotationOff", false); }
        }

        public double ActualRotationSpeed
        {
            get { return ActualIsRotationOff ? 0.0 : NominalRotationSpeed; }
        }

        public SpinningDiskStatus ActualDiskStatus
        {
            get { return ActualIsRotationOff ? SpinningDiskStatus.Stopped : SpinningDiskStatus.Synced; }
        }

        protected override DeviceConfiguration CreateConfiguration()
        {
            return new SpinningDiskConfiguration();
        }
    }
}

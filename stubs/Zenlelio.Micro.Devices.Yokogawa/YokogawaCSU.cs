// Stand-in for the device host's Yokogawa CSU spinning disk confocal unit: keeps the shutter state and disk speed it is sent to, and reports the optical section depth it is given.
namespace Zenlelio.Micro.Devices.Yokogawa
{
    public class YokogawaCSU : LightPathDevice
    {
        public YokogawaCSU()
        {
        }

        public YokogawaCSU(ComponentId componentId)
            : base(componentId)
        {
        }

        public new YokogawaCSUConfiguration Configuration
        {
            get { return base.Configuration as YokogawaCSUConfiguration; }
        }

        public bool ShutterIsClosed
        {
            get { return GetParameterValue(TargetParameters, "ShutterIsClosed", ActualShutterIsClosed); }
            set { SetParameterValue(TargetParameters, "ShutterIsClosed", value); }
        }

        public bool ActualShutterIsClosed
        {
            get { return GetParameterValue(ActualParameters, "ShutterIsClosed", true); }
        }

        public bool SpinningDiskIsRotationOff
        {
            get { return GetParameterValue(TargetParameters, "SpinningDiskIsRotationOff", ActualSpinningDiskIsRotationOff); }
            set { SetParameterValue(TargetParameters, "SpinningDiskIsRotationOff", value); }
        }

        public bool ActualSpinningDiskIsRotationOff
        {
            get { return GetParameterValue(ActualParameters, "SpinningDiskIsRotationOff", false); }
        }

        /// <summary>
        /// Rotation speed of the spinning disk in rpm.
        /// </summary>
        public double SpinningDiskRotationSpeed
        {
            get { return GetParameterValue(TargetParameters, "SpinningDiskRotationSpeed", ActualSpinningDiskRotationSpeed); }
            set { SetParameterValue(TargetParameters, "SpinningDiskRotationSpeed", value); }
        }

        public double ActualSpinningDiskRotationSpeed
        {
            get { return GetParameterValue(ActualParameters, "SpinningDiskRotationSpeed", 0.0); }
        }

        /// <summary>
        /// Depth of the optical section in micrometers, as the unit reports it for the current objective.
        /// </summary>
        public double ActualOpticalSectionDepth
        {
            get { return GetParameterValue(ActualParameters, "OpticalSectionDepth", 0.0); }
        }

        protected override DeviceConfiguration CreateConfiguration()
        {
            return new YokogawaCSUConfiguration();
        }

        /// <summary>
        /// Pinhole diameter of the spinning disk, in micrometres.
        /// </summary>
        private const double PinholeDiameter = 50d;

        /// <summary>
        /// Depth (FWHM, µm) of the confocal optical section through the disk's pinholes:
        /// √((0.88 λ / (n - √(n² - NA²)))² + (√2 n PH / NA)²), PH the pinhole in the sample (its
        /// diameter over the magnification). Wavelength in nanometres; 0 for values that give no section.
        /// </summary>
        public static double CalculateOpticalSectionDepth(double wavelength, double objectiveMagnification, double numericalAperture, double refractiveIndex)
        {
            if (!(wavelength > 0) || !(objectiveMagnification > 0) || !(numericalAperture > 0) || !(refractiveIndex > numericalAperture)
                || double.IsInfinity(wavelength))
            {
                return 0d;
            }

            double lambda = wavelength / 1000d;
            double emission = 0.88 * lambda / (refractiveIndex - System.Math.Sqrt(refractiveIndex * refractiveIndex - numericalAperture * numericalAperture));
            double pinhole = System.Math.Sqrt(2d) * refractiveIndex * (PinholeDiameter / objectiveMagnification) / numericalAperture;
            return System.Math.Sqrt(emission * emission + pinhole * pinhole);
        }
    }
}

// Stand-in for the device host's TIRF slider on the light path: keeps the angle of incidence (degrees, signed: left side negative), its offset, section and the refractive indices it is sent to, and computes the critical angle and the evanescent penetration depth from them.
using System;

namespace Zenlelio.Micro.Devices.Mtb
{
    public class TIRFSlider : LightPathDevice
    {
        /// <summary>
        /// Refractive index of water, the medium the stand-in assumes by default.
        /// </summary>
        private const double DefaultRefractiveIndex = 1.33;

        /// <summary>
        /// Refractive index of cover glass, assumed by default.
        /// </summary>
        private const double DefaultGlassRefractiveIndex = 1.518;

        public TIRFSlider()
        {
        }

        public TIRFSlider(ComponentId componentId)
            : base(componentId)
        {
        }

        public new TIRFSliderConfiguration Configuration
        {
            get { return base.Configuration as TIRFSliderConfiguration; }
        }

        public double TIRFAngle
        {
            get { return GetParameterValue(TargetParameters, "TIRFAngle", ActualTIRFAngle); }
            set { SetParameterValue(TargetParameters, "TIRFAngle", value); }
        }

        public double ActualTIRFAngle
        {
            get { return GetParameterValue(ActualParameters, "TIRFAngle", 0.0); }
        }

        public double TIRFAngleOffset
        {
            get { return GetParameterValue(TargetParameters, "TIRFAngleOffset", ActualTIRFAngleOffset); }
            set { SetParameterValue(TargetParameters, "TIRFAngleOffset", value); }
        }

        public double ActualTIRFAngleOffset
        {
            get { return GetParameterValue(ActualParameters, "TIRFAngleOffset", 0.0); }
        }

        /// <summary>
        /// The angle counts as calibrated once an angle offset has been applied.
        /// </summary>
        public bool ActualIsTIRFAngleCalibrated
        {
            get { return HasParameter(ActualParameters, "TIRFAngleOffset"); }
        }

        public AngleSection TIRFAngleSection
        {
            get { return GetSection(GetParameterValue(TargetParameters, "TIRFAngleSection", null), ActualTIRFAngleSection); }
            set { SetParameterValue(TargetParameters, "TIRFAngleSection", value.ToString()); }
        }

        /// <summary>
        /// The section last sent; before any, the section of the actual angle.
        /// </summary>
        public AngleSection ActualTIRFAngleSection
        {
            get { return GetSection(GetParameterValue(ActualParameters, "TIRFAngleSection", null), SectionOf(ActualTIRFAngle)); }
        }

        /// <summary>
        /// Whether a TIRF angle calibration runs; the calibration wizard sets it while its steps are open.
        /// </summary>
        public bool TIRFCalibrationIsRunning
        {
            get { return GetParameterValue(TargetParameters, "TIRFCalibrationIsRunning", GetParameterValue(ActualParameters, "TIRFCalibrationIsRunning", false)); }
            set { SetParameterValue(TargetParameters, "TIRFCalibrationIsRunning", value); }
        }

        public bool IsDefaultRefractiveIndex
        {
            get { return GetParameterValue(TargetParameters, "IsDefaultRefractiveIndex", ActualIsDefaultRefractiveIndex); }
            set { SetParameterValue(TargetParameters, "IsDefaultRefractiveIndex", value); }
        }

        public bool ActualIsDefaultRefractiveIndex
        {
            get { return GetParameterValue(ActualParameters, "IsDefaultRefractiveIndex", true); }
        }

        /// <summary>
        /// Refractive index of the specimen medium.
        /// </summary>
        public double RefractiveIndex
        {
            get { return GetParameterValue(TargetParameters, "RefractiveIndex", ActualRefractiveIndex); }
            set { SetParameterValue(TargetParameters, "RefractiveIndex", value); }
        }

        public double ActualRefractiveIndex
        {
            get { return ActualIsDefaultRefractiveIndex ? DefaultRefractiveIndex : GetParameterValue(ActualParameters, "RefractiveIndex", DefaultRefractiveIndex); }
        }

        public bool IsDefaultGlassRefractiveIndex
        {
            get { return GetParameterValue(TargetParameters, "IsDefaultGlassRefractiveIndex", ActualIsDefaultGlassRefractiveIndex); }
            set { SetParameterValue(TargetParameters, "IsDefaultGlassRefractiveIndex", value); }
        }

        public bool ActualIsDefaultGlassRefractiveIndex
        {
            get { return GetParameterValue(ActualParameters, "IsDefaultGlassRefractiveIndex", true); }
        }

        /// <summary>
        /// Refractive index of the cover glass.
        /// </summary>
        public double GlassRefractiveIndex
        {
            get { return GetParameterValue(TargetParameters, "GlassRefractiveIndex", ActualGlassRefractiveIndex); }
            set { SetParameterValue(TargetParameters, "GlassRefractiveIndex", value); }
        }

        public double ActualGlassRefractiveIndex
        {
            get { return ActualIsDefaultGlassRefractiveIndex ? DefaultGlassRefractiveIndex : GetParameterValue(ActualParameters, "GlassRefractiveIndex", DefaultGlassRefractiveIndex); }
        }

        /// <summary>
        /// Wavelength in nm of the light the penetration depth is computed for (488 nm until one is sent).
        /// </summary>
        public double ActualWavelength
        {
            get { return GetParameterValue(ActualParameters, "Wavelength", 488.0); }
        }

        /// <summary>
        /// Angle of incidence in degrees beyond which the light is totally reflected:
        /// asin(n_medium / n_glass).
        /// </summary>
        public double ActualCriticalAngle
        {
            get
            {
                double ratio = ActualRefractiveIndex / ActualGlassRefractiveIndex;
                return ratio >= 1.0 ? 90.0 : Math.Asin(ratio) * 180.0 / Math.PI;
            }
        }

        /// <summary>
        /// Depth in nm at which the evanescent field falls to 1/e:
        /// d = wavelength / (4 pi sqrt(n_glass^2 sin^2(angle) - n_medium^2)); infinite below the
        /// critical angle, where the light enters the specimen.
        /// </summary>
        public double ActualPenetrationDepth
        {
            get
            {
                double sine = Math.Sin(Math.Abs(ActualTIRFAngle) * Math.PI / 180.0);
                double n1 = ActualGlassRefractiveIndex;
                double n2 = ActualRefractiveIndex;
                double root = (n1 * n1 * sine * sine) - (n2 * n2);
                return root <= 0.0 ? double.PositiveInfinity : ActualWavelength / (4.0 * Math.PI * Math.Sqrt(root));
            }
        }

        /// <summary>
        /// Moves to the critical angle on the left side of the pupil.
        /// </summary>
        public HardwareFunction GotoTIRFOnLeftSide()
        {
            return new HardwareFunction(() => GotoTIRF(AngleSection.TIRFAngleSectionLeft, -ActualCriticalAngle));
        }

        /// <summary>
        /// Moves to the critical angle on the right side of the pupil.
        /// </summary>
        public HardwareFunction GotoTIRFOnRightSide()
        {
            return new HardwareFunction(() => GotoTIRF(AngleSection.TIRFAngleSectionRight, ActualCriticalAngle));
        }

        /// <summary>
        /// A new angle or index also changes the section, penetration depth and critical angle.
        /// </summary>
        public override string GetPropertyMapping(ComponentId componentId, string parameterName, bool actualParameter)
        {
            if (actualParameter && parameterName == "TIRFAngle")
            {
                return "ActualTIRFAngle,ActualTIRFAngleSection,ActualPenetrationDepth";
            }

            if (actualParameter && (parameterName == "RefractiveIndex" || parameterName == "GlassRefractiveIndex"))
            {
                return "Actual" + parameterName + ",ActualCriticalAngle,ActualPenetrationDepth";
            }

            if (actualParameter && parameterName == "TIRFAngleOffset")
            {
                return "ActualTIRFAngleOffset,ActualIsTIRFAngleCalibrated";
            }

            return base.GetPropertyMapping(componentId, parameterName, actualParameter);
        }

        protected override DeviceConfiguration CreateConfiguration()
        {
            return new TIRFSliderConfiguration();
        }

        private void GotoTIRF(AngleSection section, double angle)
        {
            TIRFAngleSection = section;
            TIRFAngle = angle;
            Apply();
        }

        private AngleSection SectionOf(double angle)
        {
            double critical = ActualCriticalAngle;
            if (angle <= -critical)
            {
                return AngleSection.TIRFAngleSectionLeft;
            }

            return angle >= critical ? AngleSection.TIRFAngleSectionRight : AngleSection.TIRFAngleSectionEPI;
        }

        private static AngleSection GetSection(string text, AngleSection defaultValue)
        {
            AngleSection section;
            return text != null && Enum.TryParse(text, out section) ? section : defaultValue;
        }
    }
}

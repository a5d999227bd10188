// Stand-in for the device host's transmitted light illumination unit (contrast changer, best mode, lamp): keeps the values it is sent to.
using System.Linq;

namespace Zenlelio.Micro.Devices.Mtb
{
    /// <summary>
    /// Keeps the contrast changer position, best mode and lamp intensity as target parameters that
    /// fall back to the actual ones. It finds the contrast changer element at the actual position
    /// in its configuration. Changes of the actual contrast position are reported as
    /// ContrastChangerActualPosition.
    /// </summary>
    public class TransmittedLightIlluminationUnit : LightPathDevice
    {
        public TransmittedLightIlluminationUnit()
        {
        }

        public TransmittedLightIlluminationUnit(ComponentId componentId)
            : base(componentId)
        {
        }

        public new TLIlluminationUnitConfiguration Configuration
        {
            get { return base.Configuration as TLIlluminationUnitConfiguration; }
        }

        public int ContrastChangerPosition
        {
            get { return GetParameterValue(TargetParameters, "ContrastChangerPosition", GetParameterValue(ActualParameters, "ContrastChangerPosition", 0)); }
            set { SetParameterValue(TargetParameters, "ContrastChangerPosition", value); }
        }

        public string ContrastChangerPositionName
        {
            get { return GetParameterValue(TargetParameters, "ContrastChangerPositionName", string.Empty); }
            set { SetParameterValue(TargetParameters, "ContrastChangerPositionName", value); }
        }

        public bool IsBestModeOn
        {
            get { return GetParameterValue(TargetParameters, "IsBestModeOn", GetParameterValue(ActualParameters, "IsBestModeOn", false)); }
            set { SetParameterValue(TargetParameters, "IsBestModeOn", value); }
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
        /// The lamp gives light while its actual intensity is above zero.
        /// </summary>
        public bool ActualLampActive
        {
            get { return ActualIntensity > 0; }
        }

        /// <summary>
        /// The contrast changer element at the actual position, null where there is none.
        /// </summary>
        public ChangerElementConfiguration GetCurrentContrastChangerItem()
        {
            int position = GetParameterValue(ActualParameters, "ContrastChangerPosition", 0);
            return Configuration == null ? null : Configuration.ChangerElementsContrastChanger.FirstOrDefault(e => e.Position == position);
        }

        /// <summary>
        /// The view model listens for "ContrastChangerActualPosition".
        /// </summary>
        public override string GetPropertyMapping(ComponentId componentId, string parameterName, bool actualParameter)
        {
            if (actualParameter && parameterName == "ContrastChangerPosition")
            {
                return "ContrastChangerActualPosition";
            }

            return base.GetPropertyMapping(componentId, parameterName, actualParameter);
        }

        protected override DeviceConfiguration CreateConfiguration()
        {
            return new TLIlluminationUnitConfiguration();
        }
    }
}

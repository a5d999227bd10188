// Stand-in for the device host's VivaTome 2 hardware (grid changer, status, depth information): keeps the values it is sent to.
using System.Collections.Generic;

namespace Zenlelio.Micro.Devices.VivaTome2
{
    public class VivaTome2Hardware : LightPathDevice
    {
        public VivaTome2Hardware()
        {
            ActualDepthInfo = new List<VivaTome2DepthInfoElement>();
        }

        public VivaTome2Hardware(ComponentId componentId)
            : base(componentId)
        {
            ActualDepthInfo = new List<VivaTome2DepthInfoElement>();
        }

        public new VivaTome2Configuration Configuration
        {
            get { return base.Configuration as VivaTome2Configuration; }
        }

        /// <summary>
        /// Optical section thickness per wavelength, as the device last reported it.
        /// </summary>
        public List<VivaTome2DepthInfoElement> ActualDepthInfo { get; private set; }

        public bool ActualIsCalibrated
        {
            get { return GetParameterValue(ActualParameters, "IsCalibrated", false); }
        }

        public VivaTome2Status ActualStatus
        {
            get { return ParseEnum(GetParameterValue(ActualParameters, "Status", null), ActualIsCalibrated ? VivaTome2Status.Calibrated : VivaTome2Status.NotCalibrated); }
        }

        /// <summary>
        /// The grid the device recommends for the objective in use; Undefined until it reports one.
        /// </summary>
        public VivaTome2Grid ActualRecommendedGrid
        {
            get { return ParseEnum(GetParameterValue(ActualParameters, "RecommendedGrid", null), VivaTome2Grid.Undefined); }
        }

        public VivaTome2Grid Grid
        {
            get { return ParseEnum(GetParameterValue(TargetParameters, "Grid", null), ActualGrid); }
            set { SetParameterValue(TargetParameters, "Grid", value.ToString()); }
        }

        public VivaTome2Grid ActualGrid
        {
            get { return ParseEnum(GetParameterValue(ActualParameters, "Grid", null), VivaTome2Grid.Undefined); }
        }

        public bool DeviceSwitchedOff
        {
            get { return GetParameterValue(TargetParameters, "DeviceSwitchedOff", ActualDeviceSwitchedOff); }
            set { SetParameterValue(TargetParameters, "DeviceSwitchedOff", value); }
        }

        public bool ActualDeviceSwitchedOff
        {
            get { return GetParameterValue(ActualParameters, "DeviceSwitchedOff", false); }
        }

        public bool AutomaticGridControl
        {
            get { return GetParameterValue(TargetParameters, "AutomaticGridControl", ActualAutomaticGridControl); }
            set { SetParameterValue(TargetParameters, "AutomaticGridControl", value); }
        }

        public bool ActualAutomaticGridControl
        {
            get { return GetParameterValue(ActualParameters, "AutomaticGridControl", false); }
        }

        protected override DeviceConfiguration CreateConfiguration()
        {
            return new VivaTome2Configuration();
        }

        private static T ParseEnum<T>(string text, T defaultValue) where T : struct
        {
            T value;
            return text != null && System.Enum.TryParse(text, out value) ? value : defaultValue;
        }
    }
}

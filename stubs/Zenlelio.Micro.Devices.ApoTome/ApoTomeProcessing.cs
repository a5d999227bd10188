// Stand-in for the device host's ApoTome image processing (live and acquisition mode, phase count, filter, camera): keeps the values it is sent to.
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.Micro.Devices.ApoTome
{
    public class ApoTomeProcessing : LightPathDevice
    {
        public ApoTomeProcessing()
        {
        }

        public ApoTomeProcessing(ComponentId componentId)
            : base(componentId)
        {
        }

        public bool ActualIsCalibrated
        {
            get { return GetParameterValue(ActualParameters, "IsCalibrated", false); }
        }

        public ApoTomeAcquisitionMode LiveMode
        {
            get { return ParseEnum(GetParameterValue(TargetParameters, "LiveMode", null), ActualLiveMode); }
            set { SetParameterValue(TargetParameters, "LiveMode", value.ToString()); }
        }

        public ApoTomeAcquisitionMode ActualLiveMode
        {
            get { return ParseEnum(GetParameterValue(ActualParameters, "LiveMode", null), ApoTomeAcquisitionMode.Grid); }
        }

        public ApoTomeAcquisitionMode AcquisitionMode
        {
            get { return ParseEnum(GetParameterValue(TargetParameters, "AcquisitionMode", null), ActualAcquisitionMode); }
            set { SetParameterValue(TargetParameters, "AcquisitionMode", value.ToString()); }
        }

        public ApoTomeAcquisitionMode ActualAcquisitionMode
        {
            get { return ParseEnum(GetParameterValue(ActualParameters, "AcquisitionMode", null), ApoTomeAcquisitionMode.Grid); }
        }

        public int PhaseCount
        {
            get { return GetParameterValue(TargetParameters, "PhaseCount", ActualPhaseCount); }
            set { SetParameterValue(TargetParameters, "PhaseCount", value); }
        }

        public int ActualPhaseCount
        {
            get { return GetParameterValue(ActualParameters, "PhaseCount", 5); }
        }

        public ApoTomeFilter Filter
        {
            get { return ParseEnum(GetParameterValue(TargetParameters, "Filter", null), ActualFilter); }
            set { SetParameterValue(TargetParameters, "Filter", value.ToString()); }
        }

        public ApoTomeFilter ActualFilter
        {
            get { return ParseEnum(GetParameterValue(ActualParameters, "Filter", null), ApoTomeFilter.Off); }
        }

        public string GenericCamera
        {
            get { return GetParameterValue(TargetParameters, "GenericCamera", ActualGenericCamera); }
            set { SetParameterValue(TargetParameters, "GenericCamera", value); }
        }

        public string ActualGenericCamera
        {
            get { return GetParameterValue(ActualParameters, "GenericCamera", ApoTomeDefaults.GenericCamera); }
        }

        public bool ImageNormalization
        {
            get { return GetParameterValue(TargetParameters, "ImageNormalization", ActualImageNormalization); }
            set { SetParameterValue(TargetParameters, "ImageNormalization", value); }
        }

        public bool ActualImageNormalization
        {
            get { return GetParameterValue(ActualParameters, "ImageNormalization", false); }
        }

        /// <summary>
        /// The camera id the device keeps stored over restarts; empty while none is stored.
        /// </summary>
        public string ActualSavedGenericCamera
        {
            get { return GetParameterValue(ActualParameters, "SavedGenericCamera", string.Empty); }
        }

        /// <summary>
        /// The cameras the ApoTome can work with, as id and name one after the other, kept as one ';'-separated parameter.
        /// </summary>
        public List<string> ActualGenericCameraList
        {
            get
            {
                string text = GetParameterValue(ActualParameters, "GenericCameraList", string.Empty);
                return string.IsNullOrEmpty(text) ? new List<string>() : text.Split(';').ToList();
            }
        }

        private static T ParseEnum<T>(string text, T defaultValue) where T : struct
        {
            T value;
            return text != null && System.Enum.TryParse(text, out value) ? value : defaultValue;
        }
    }
}

// Stand-in for the device host's microscope manager of the stand (contrast method, light manager and contrast manager modes, the stand's switches): keeps the values it is sent to.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class MicroscopeManager : LightPathDevice
    {
        public MicroscopeManager()
        {
        }

        public MicroscopeManager(ComponentId componentId)
            : base(componentId)
        {
        }

        public new MicroscopeManagerConfiguration Configuration
        {
            get { return base.Configuration as MicroscopeManagerConfiguration; }
        }

        /// <summary>
        /// The stand's key that the next Apply presses (0: the loader door key); -1 presses none.
        /// </summary>
        public int ExecuteVirtualKey
        {
            get { return GetParameterValue(TargetParameters, "ExecuteVirtualKey", -1); }
            set { SetParameterValue(TargetParameters, "ExecuteVirtualKey", value); }
        }

        public ContrastManagerContrastMethods ContrastManagerContrastMethod
        {
            get { return GetEnum(GetParameterValue(TargetParameters, "ContrastManagerContrastMethod", null), ActualContrastManagerContrastMethod); }
            set { SetParameterValue(TargetParameters, "ContrastManagerContrastMethod", value.ToString()); }
        }

        public ContrastManagerContrastMethods ActualContrastManagerContrastMethod
        {
            get { return GetEnum(GetParameterValue(ActualParameters, "ContrastManagerContrastMethod", null), ContrastManagerContrastMethods.Unknown); }
        }

        public ContrastManagerModes ContrastManagerMode
        {
            get { return GetEnum(GetParameterValue(TargetParameters, "ContrastManagerMode", null), ActualContrastManagerMode); }
            set { SetParameterValue(TargetParameters, "ContrastManagerMode", value.ToString()); }
        }

        public ContrastManagerModes ActualContrastManagerMode
        {
            get { return GetEnum(GetParameterValue(ActualParameters, "ContrastManagerMode", null), ContrastManagerModes.Off); }
        }

        public LightManagerModes LightManagerMode
        {
            get { return GetEnum(GetParameterValue(TargetParameters, "LightManagerMode", null), ActualLightManagerMode); }
            set { SetParameterValue(TargetParameters, "LightManagerMode", value.ToString()); }
        }

        public LightManagerModes ActualLightManagerMode
        {
            get { return GetEnum(GetParameterValue(ActualParameters, "LightManagerMode", null), LightManagerModes.Off); }
        }

        public bool IsCondenserFocusing
        {
            get { return GetParameterValue(TargetParameters, "IsCondenserFocusing", ActualIsCondenserFocusing); }
            set { SetParameterValue(TargetParameters, "IsCondenserFocusing", value); }
        }

        public bool ActualIsCondenserFocusing
        {
            get { return GetParameterValue(ActualParameters, "IsCondenserFocusing", false); }
        }

        public bool IsCurrentFeed
        {
            get { return GetParameterValue(TargetParameters, "IsCurrentFeed", ActualIsCurrentFeed); }
            set { SetParameterValue(TargetParameters, "IsCurrentFeed", value); }
        }

        public bool ActualIsCurrentFeed
        {
            get { return GetParameterValue(ActualParameters, "IsCurrentFeed", false); }
        }

        public bool IsDazzleProtection
        {
            get { return GetParameterValue(TargetParameters, "IsDazzleProtection", ActualIsDazzleProtection); }
            set { SetParameterValue(TargetParameters, "IsDazzleProtection", value); }
        }

        public bool ActualIsDazzleProtection
        {
            get { return GetParameterValue(ActualParameters, "IsDazzleProtection", false); }
        }

        public bool IsLightManagerTemporary
        {
            get { return GetParameterValue(TargetParameters, "IsLightManagerTemporary", ActualIsLightManagerTemporary); }
            set { SetParameterValue(TargetParameters, "IsLightManagerTemporary", value); }
        }

        public bool ActualIsLightManagerTemporary
        {
            get { return GetParameterValue(ActualParameters, "IsLightManagerTemporary", false); }
        }

        public bool IsParfocalCorrection
        {
            get { return GetParameterValue(TargetParameters, "IsParfocalCorrection", ActualIsParfocalCorrection); }
            set { SetParameterValue(TargetParameters, "IsParfocalCorrection", value); }
        }

        public bool ActualIsParfocalCorrection
        {
            get { return GetParameterValue(ActualParameters, "IsParfocalCorrection", false); }
        }

        public bool IsLoadWorkCoupling
        {
            get { return GetParameterValue(TargetParameters, "IsLoadWorkCoupling", ActualIsLoadWorkCoupling); }
            set { SetParameterValue(TargetParameters, "IsLoadWorkCoupling", value); }
        }

        public bool ActualIsLoadWorkCoupling
        {
            get { return GetParameterValue(ActualParameters, "IsLoadWorkCoupling", false); }
        }

        public bool IsVignettingFreeModeTemporary
        {
            get { return GetParameterValue(TargetParameters, "IsVignettingFreeModeTemporary", ActualIsVignettingFreeModeTemporary); }
            set { SetParameterValue(TargetParameters, "IsVignettingFreeModeTemporary", value); }
        }

        public bool ActualIsVignettingFreeModeTemporary
        {
            get { return GetParameterValue(ActualParameters, "IsVignettingFreeModeTemporary", false); }
        }

        /// <summary>
        /// The stand reports that its laser safety interlock is active.
        /// </summary>
        public bool IsLaserSafety
        {
            get { return GetParameterValue(ActualParameters, "IsLaserSafety", false); }
        }

        protected override DeviceConfiguration CreateConfiguration()
        {
            return new MicroscopeManagerConfiguration();
        }

        private static T GetEnum<T>(string text, T defaultValue)
            where T : struct
        {
            T value;
            return text != null && System.Enum.TryParse(text, out value) ? value : defaultValue;
        }
    }
}

// Stand-in for the device host's AOTF (acousto-optical tunable filter): keeps the blanking state and filter changer position it is sent to.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class AOTF : LightPathDevice
    {
        /// <summary>
        /// Name of the blanking parameter (IsBlanked).
        /// </summary>
        public const string ParameterIsBlanked = "IsBlanked";

        public AOTF()
        {
        }

        public AOTF(ComponentId componentId)
            : base(componentId)
        {
        }

        public new AOTFConfiguration Configuration
        {
            get { return base.Configuration as AOTFConfiguration; }
            set { base.Configuration = value; }
        }

        public bool IsBlanked
        {
            get { return GetParameterValue(TargetParameters, "IsBlanked", ActualIsBlanked); }
            set { SetParameterValue(TargetParameters, "IsBlanked", value); }
        }

        public bool ActualIsBlanked
        {
            get { return GetParameterValue(ActualParameters, "IsBlanked", false); }
        }

        public int FilterChangerPosition
        {
            get { return GetParameterValue(TargetParameters, "FilterChangerPosition", ActualFilterChangerPosition); }
            set { SetParameterValue(TargetParameters, "FilterChangerPosition", value); }
        }

        public int ActualFilterChangerPosition
        {
            get { return GetParameterValue(ActualParameters, "FilterChangerPosition", 1); }
        }

        protected override DeviceConfiguration CreateConfiguration()
        {
            return new AOTFConfiguration();
        }
    }
}

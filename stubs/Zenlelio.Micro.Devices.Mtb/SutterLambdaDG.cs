// Stand-in for the device host's Sutter Lambda DG light source: a shutter with turbo blanking and two filter wheels (excitation, transmission) that keep the positions they are sent to.
using System.Linq;

namespace Zenlelio.Micro.Devices.Mtb
{
    public class SutterLambdaDG : LightPathDevice
    {
        public SutterLambdaDG()
        {
        }

        public SutterLambdaDG(ComponentId componentId)
            : base(componentId)
        {
        }

        public new SutterLambdaDGConfiguration Configuration
        {
            get { return base.Configuration as SutterLambdaDGConfiguration; }
            set { base.Configuration = value; }
        }

        public bool IsClosed
        {
            get { return GetParameterValue(TargetParameters, "IsClosed", ActualIsClosed); }
            set { SetParameterValue(TargetParameters, "IsClosed", value); }
        }

        public bool ActualIsClosed
        {
            get { return GetParameterValue(ActualParameters, "IsClosed", true); }
        }

        public bool IsTurboBlanking
        {
            get { return GetParameterValue(TargetParameters, "IsTurboBlanking", ActualIsTurboBlanking); }
            set { SetParameterValue(TargetParameters, "IsTurboBlanking", value); }
        }

        public bool ActualIsTurboBlanking
        {
            get { return GetParameterValue(ActualParameters, "IsTurboBlanking", false); }
        }

        public int ExcitationPosition
        {
            get { return GetParameterValue(TargetParameters, "ExcitationPosition", GetParameterValue(ActualParameters, "ExcitationPosition", 0)); }
            set { SetParameterValue(TargetParameters, "ExcitationPosition", value); }
        }

        public string ExcitationPositionName
        {
            get { return GetParameterValue(TargetParameters, "ExcitationPositionName", string.Empty); }
            set { SetParameterValue(TargetParameters, "ExcitationPositionName", value); }
        }

        public int TransmissionPosition
        {
            get { return GetParameterValue(TargetParameters, "TransmissionPosition", GetParameterValue(ActualParameters, "TransmissionPosition", 0)); }
            set { SetParameterValue(TargetParameters, "TransmissionPosition", value); }
        }

        public string TransmissionPositionName
        {
            get { return GetParameterValue(TargetParameters, "TransmissionPositionName", string.Empty); }
            set { SetParameterValue(TargetParameters, "TransmissionPositionName", value); }
        }

        /// <summary>
        /// The excitation filter at the wheel's actual position, null where there is none.
        /// </summary>
        public ChangerElementConfiguration GetCurrentExcitationFilterItem()
        {
            int position = GetParameterValue(ActualParameters, "ExcitationPosition", 0);
            return Configuration == null ? null : Configuration.ExcitationFilters.FirstOrDefault(e => e.Position == position);
        }

        public ChangerElementConfiguration GetCurrentTransmissionFilterItem()
        {
            int position = GetParameterValue(ActualParameters, "TransmissionPosition", 0);
            return Configuration == null ? null : Configuration.TransmissionFilters.FirstOrDefault(e => e.Position == position);
        }

        protected override DeviceConfiguration CreateConfiguration()
        {
            return new SutterLambdaDGConfiguration();
        }
    }
}

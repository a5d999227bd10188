// Stand-in for the device host's condenser (compound of the condenser's changers and focus): keeps the contrast position, aperture stop and front lens state it is sent to.
using System.Linq;
using Zenlelio.Micro.Devices.Mtb;

namespace Zenlelio.Micro.Devices.Compounds
{
    public class Condenser : LightPathDevice
    {
        /// <summary>
        /// Raised after Apply when the aperture stop, resp. the contrast changer, has reached a new value.
        /// </summary>
        public event System.EventHandler<System.EventArgs> ActualApertureStopValueSettled;

        public event System.EventHandler<System.EventArgs> ContrastChangerActualPositionSettled;

        public Condenser()
        {
        }

        public Condenser(ComponentId componentId)
            : base(componentId)
        {
        }

        public new CondenserConfiguration Configuration
        {
            get { return base.Configuration as CondenserConfiguration; }
        }

        public int ContrastChangerPosition
        {
            get { return GetParameterValue(TargetParameters, "ContrastChangerPosition", GetParameterValue(ActualParameters, "ContrastChangerPosition", 0)); }
            set { SetParameterValue(TargetParameters, "ContrastChangerPosition", value); }
        }

        public int ContrastChangerActualPosition
        {
            get { return GetParameterValue(ActualParameters, "ContrastChangerPosition", 0); }
        }

        public string ContrastChangerPositionName
        {
            get { return GetParameterValue(TargetParameters, "ContrastChangerPositionName", string.Empty); }
            set { SetParameterValue(TargetParameters, "ContrastChangerPositionName", value); }
        }

        public double ApertureStopValue
        {
            get { return GetParameterValue(TargetParameters, "ApertureStopValue", ActualApertureStopValue); }
            set { SetParameterValue(TargetParameters, "ApertureStopValue", value); }
        }

        public double ActualApertureStopValue
        {
            get { return GetParameterValue(ActualParameters, "ApertureStopValue", 0.0); }
        }

        /// <summary>
        /// Front lens state; null while the condenser has not reported it.
        /// </summary>
        public bool? IsFrontLensSwungIn
        {
            get
            {
                string text = GetParameterValue(TargetParameters, "IsFrontLensSwungIn", GetParameterValue(ActualParameters, "IsFrontLensSwungIn", string.Empty));
                bool value;
                return bool.TryParse(text, out value) ? value : null;
            }

            set { SetParameterValue(TargetParameters, "IsFrontLensSwungIn", value.HasValue ? value.Value.ToString() : string.Empty); }
        }

        /// <summary>
        /// Front lens changer position: 2 swung in, 1 swung out.
        /// </summary>
        public int GetFrontLensPositionFromSwungInValue(bool? isSwungIn)
        {
            return isSwungIn == true ? 2 : 1;
        }

        /// <summary>
        /// Text of a contrast changer position: its element name, or the position number where the name is empty.
        /// </summary>
        public static string GetContrastChangerName(string positionName, int position)
        {
            return string.IsNullOrEmpty(positionName) ? position.ToString(System.Globalization.CultureInfo.InvariantCulture) : positionName;
        }

        /// <summary>
        /// Text of a front lens changer position (2 swung in, 1 swung out).
        /// </summary>
        public static string GetFrontLensState(int position)
        {
            return position == 2 ? "Front lens in" : "Front lens out";
        }

        /// <summary>
        /// Name of the contrast changer element at <paramref name="position"/> (its configured name, else the number).
        /// </summary>
        public string GetContrastPositionName(int position)
        {
            ChangerElementConfiguration element = Configuration == null ? null : Configuration.ChangerElementsContrastChanger.FirstOrDefault(e => e.Position == position);
            return GetContrastChangerName(element == null ? null : element.Name, position);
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

        public override void Apply()
        {
            double apertureStop = ActualApertureStopValue;
            int contrastPosition = ContrastChangerActualPosition;
            base.Apply();
            if (apertureStop != ActualApertureStopValue)
            {
                ActualApertureStopValueSettled?.Invoke(this, System.EventArgs.Empty);
            }

            if (contrastPosition != ContrastChangerActualPosition)
            {
                ContrastChangerActualPositionSettled?.Invoke(this, System.EventArgs.Empty);
            }
        }

        protected override DeviceConfiguration CreateConfiguration()
        {
            return new CondenserConfiguration();
        }
    }
}

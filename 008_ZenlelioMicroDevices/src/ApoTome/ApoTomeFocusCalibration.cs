// Added (absent from the first commit): the ApoTome grid focus calibration: the grid focus position (1 to 256) at which
// the projected grid is sharpest, for the grid, objective and reflector it was found with (the ApoTome focus wizard's result).
using System.Collections.Generic;
using System.Globalization;

namespace Zenlelio.Micro.Devices.ApoTome
{
    [Zenlelio.Micro.Reflection.CalibrationDocumentAttribute("ApoTomeFocusCalibration", "ApoTome Focus Calibrations", "xml")]
    public class ApoTomeFocusCalibration : CalibrationBase
    {
        private double focusPosition;

        public ApoTomeFocusCalibration()
            : base("ApoTomeFocusCalibration")
        {
            this.Initialize(
                new List<string>
                {
                    ComponentIds.ApoTome.Id + ":ApoTomeGrid",
                    ComponentIds.ObjectiveChanger.Id + ":Position",
                    ComponentIds.ReflectorChanger.Id + ":Position"
                },
                ComponentIds.ApoTome.Id,
                ComponentIds.ApoTome.Id);
        }

        /// <summary>
        /// The grid focus position.
        /// </summary>
        public double FocusPosition
        {
            get { return this.focusPosition; }
            set
            {
                if (this.focusPosition != value)
                {
                    this.focusPosition = value;
                    this.OnPropertyChanged("FocusPosition");
                }
            }
        }

        protected override void LoadFromXml(IXStorage storage)
        {
            base.LoadFromXml(storage);
            double value;
            this.focusPosition = double.TryParse(storage.GetElementValue("FocusPosition", null), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0.0;
        }

        protected override void SaveToXml(IXStorage storage)
        {
            base.SaveToXml(storage);
            storage.SetElementValue("FocusPosition", this.focusPosition.ToString("R", CultureInfo.InvariantCulture));
        }
    }
}

// Added (absent from the first commit): the ApoTome full phase calibration: the phase steps that shift a grid by one
// period, for the grid it was found with (the ApoTome phase wizard's result; it adds one for each grid of the slider).
using System.Collections.Generic;
using System.Globalization;

namespace Zenlelio.Micro.Devices.ApoTome
{
    [Zenlelio.Micro.Reflection.CalibrationDocumentAttribute("ApoTomePhaseCalibration", "ApoTome Phase Calibrations", "xml")]
    public class ApoTomePhaseCalibration : CalibrationBase
    {
        private double fullPhase;

        public ApoTomePhaseCalibration()
            : base("ApoTomePhaseCalibration")
        {
            this.Initialize(new List<string> { ComponentIds.ApoTome.Id + ":ApoTomeGrid" }, ComponentIds.ApoTome.Id, ComponentIds.ApoTome.Id);
        }

        /// <summary>
        /// Phase steps per grid period.
        /// </summary>
        public double FullPhase
        {
            get { return this.fullPhase; }
            set
            {
                if (this.fullPhase != value)
                {
                    this.fullPhase = value;
                    this.OnPropertyChanged("FullPhase");
                }
            }
        }

        protected override void LoadFromXml(IXStorage storage)
        {
            base.LoadFromXml(storage);
            double value;
            this.fullPhase = double.TryParse(storage.GetElementValue("FullPhase", null), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0.0;
        }

        protected override void SaveToXml(IXStorage storage)
        {
            base.SaveToXml(storage);
            storage.SetElementValue("FullPhase", this.fullPhase.ToString("R", CultureInfo.InvariantCulture));
        }
    }
}

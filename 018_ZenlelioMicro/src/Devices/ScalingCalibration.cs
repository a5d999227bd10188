// Added (absent from the first commit): the scaling calibration document: the total magnification measured for an objective position (camera pixel distance over the measured size of an image pixel), which replaces the objective's nominal magnification where tiles and scan areas are sized.
using System.Globalization;

namespace Zenlelio.Micro.Devices
{
    [Zenlelio.Micro.Reflection.CalibrationDocumentAttribute("ScalingCalibration", "Scaling Calibrations", "czscal")]
    public class ScalingCalibration : CalibrationBase
    {
        public ScalingCalibration()
            : base("ScalingCalibration")
        {
        }

        /// <summary>
        /// A calibration for the objective at the position of the given name on the objective changer.
        /// </summary>
        public ScalingCalibration(string objectivePositionName, double totalMagnification)
            : base("ScalingCalibration")
        {
            this.Initialize(new[] { ComponentIds.ObjectiveChanger.Id + ':' + "PositionName" }, ComponentIds.ObjectiveChanger.Id, null);
            this.SetComponentIdAndPropertyValue(ComponentIds.ObjectiveChanger.Id + ':' + "PositionName", objectivePositionName);
            this.TotalMagnification = totalMagnification;
        }

        /// <summary>
        /// The measured total magnification; 0 while none is measured.
        /// </summary>
        public double TotalMagnification { get; set; }

        protected override void LoadFromXml(IXStorage storage)
        {
            base.LoadFromXml(storage);
            this.TotalMagnification = double.Parse(storage.GetElementValue("TotalMagnification", "0"), CultureInfo.InvariantCulture);
        }

        protected override void SaveToXml(IXStorage storage)
        {
            base.SaveToXml(storage);
            storage.SetElementValue("TotalMagnification", this.TotalMagnification.ToString("R", CultureInfo.InvariantCulture));
        }
    }
}

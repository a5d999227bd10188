using System.Windows;

namespace Zenlelio.Micro.Acquisition.Processing
{
    /// <summary>
	/// Defines the contract of stitching information for used to calibrate and then
	/// configure shift map.
	/// </summary>
    public interface IParamStitchingCalibration
    {
        /// stitching data needed for calibration.
        StitchingCalibrationInfo StitchingCalibration { get; set; }
    }
}

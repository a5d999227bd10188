/*
 * Holds a position accuracy size and average shift information as settable properties.
 */
using System.Drawing;

namespace Zenlelio.Micro.Acquisition.Processing
{
    public class StitchingCalibrationInfo
    {
        public Size PositionAcuracy { get; set; }
        public AverageShiftInformation ShiftInformation { get; set; }
    }
}

/*
 * The average tile shift part of a stitching calibration (StitchingCalibrationInfo). The loop
 * entities hand each stitching filter a fresh, empty one before a run; nothing reads it yet.
 */
namespace Zenlelio.Micro.Acquisition.Processing
{
    public class AverageShiftInformation
    {
    }
}

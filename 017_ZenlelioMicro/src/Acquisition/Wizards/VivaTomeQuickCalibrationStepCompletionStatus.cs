// How a step of the VivaTome quick calibration ended; Indeterminate while it has not.
namespace Zenlelio.Micro.Acquisition.Wizards
{
    public enum VivaTomeQuickCalibrationStepCompletionStatus
    {
        Indeterminate,
        Successful,
        Unsuccessful
    }
}

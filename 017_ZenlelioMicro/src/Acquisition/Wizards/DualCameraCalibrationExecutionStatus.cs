// The state of the dual camera function calibration: nothing run yet, running, then successful, failed or cancelled.
namespace Zenlelio.Micro.Acquisition.Wizards
{
    public enum DualCameraCalibrationExecutionStatus
    {
        None,
        Running,
        Successful,
        Failed,
        Cancelled
    }
}

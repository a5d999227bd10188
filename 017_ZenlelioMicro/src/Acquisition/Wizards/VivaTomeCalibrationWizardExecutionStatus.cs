// The state of the VivaTome calibration calculation: waiting to start, running, then successful, failed or canceled.
namespace Zenlelio.Micro.Acquisition.Wizards
{
    public enum VivaTomeCalibrationWizardExecutionStatus
    {
        Waiting,
        Running,
        Successful,
        Failed,
        Canceled
    }
}

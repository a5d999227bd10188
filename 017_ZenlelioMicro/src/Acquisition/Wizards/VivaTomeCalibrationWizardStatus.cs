// How a VivaTome calibration (or one of its steps) ended; Unknown before it has run.
namespace Zenlelio.Micro.Acquisition.Wizards
{
    public enum VivaTomeCalibrationWizardStatus
    {
        Unknown,
        Normal,
        Warning,
        Error
    }
}

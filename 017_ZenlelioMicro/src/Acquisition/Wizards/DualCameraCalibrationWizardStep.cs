// The steps of the dual camera calibration wizard that the wizard core prepares and finishes.
namespace Zenlelio.Micro.Acquisition.Wizards
{
    public enum DualCameraCalibrationWizardStep
    {
        ManualChannelAlignmentStep,
        FunctionCalibrationStep
    }
}

namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// The steps of the VivaTome calibration wizard that the wizard core prepares and finishes:
    /// the two image acquisitions (alignment, then factor) and the calculation from them.
    /// </summary>
    public enum VivaTomeCalibrationWizardStep
    {
        AlignmentCalibration,
        FactorCalibration,
        Calculation,
    }
}

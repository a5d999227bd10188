namespace Zenlelio.Micro.Acquisition.ViewModels
{
    /// <summary>
    /// Whether an acquisition mode can run the experiment: not known until the experiment has been
    /// validated, possible, or not possible.
    /// </summary>
    public enum AcquisitionModeValidationState
    {
        Unknown,
        Ok,
        Error
    }
}

namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// The preview-scan step of the scan-profile wizards (online and offline), as its step control switches it
    /// between the prescan setup and the profile (ROI) definition.
    /// </summary>
    public interface IScanProfileWizardStepPreviewScan
    {
        /// <summary>
        /// Gets whether the step is in prescan setup mode (else in profile definition mode).
        /// </summary>
        bool PrescanMode { get; }

        /// <summary>
        /// Switches the step to the other mode.
        /// </summary>
        void TriggerSetProfileMode();
    }
}

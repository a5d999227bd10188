namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// What the scan-profile wizards (ScanProfileWizard, ScanProfileOfflineWizard, ScanProfileTissueDetectionWizard)
    /// share with the step controls that take any of them as data context: the profile being edited, the scan type
    /// switches and the tissue detection settings.
    /// </summary>
    public interface IScanProfileWizard
    {
        /// <summary>
        /// Gets the scan profile the wizard edits.
        /// </summary>
        ScanProfile WorkScanProfile { get; }

        /// <summary>
        /// Gets or sets whether the profile scans in fluorescence (else bright field).
        /// </summary>
        bool IsFluorescense { get; set; }

        /// <summary>
        /// Gets or sets whether the tissue detection recognizes marker lines.
        /// </summary>
        bool IsMarkerRecognition { get; set; }

        /// <summary>
        /// Gets or sets whether the coarse autofocus correction is used.
        /// </summary>
        bool UseRACCoarse { get; set; }

        /// <summary>
        /// Gets or sets whether the fine autofocus correction is used.
        /// </summary>
        bool UseRACFine { get; set; }

        /// <summary>
        /// Gets the selected tissue detection setting.
        /// </summary>
        PreScanSetting SelectedTDSetting { get; }

        /// <summary>
        /// Gets or sets whether a new tissue detection setting is being created.
        /// </summary>
        bool NewTDSettingCreation { get; set; }

        /// <summary>
        /// Gets whether the tissue detection runs again on every setting change.
        /// </summary>
        bool TissueDetectionLiveUpdate { get; }

        /// <summary>
        /// Starts the tissue detection on the preview image, showing the given progress message.
        /// </summary>
        void StartTissueDetection(string progressMessage);
    }
}

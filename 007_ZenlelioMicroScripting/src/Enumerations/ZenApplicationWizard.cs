namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// The wizards that ZenApplication.ShowWizard starts: each member is the key of a Wizard plug-in
    /// attribute, which ShowWizard passes on by name.
    /// </summary>
    public enum ZenApplicationWizard
    {
        AnalysisWizard1,
        ApoTomeFocus,
        ApoTomePhase,
        DualCameraCalibration,
        EasyScanProfileWizard,
        SampleHolderCalibration,
        ScanProfileOfflineWizard,
        ScanProfileTissueDetectionWizard,
        ScanProfileWizard,
        SlideScannerCalibration,
        SmartScanProfileSelection,
        TIRFOffsetCalibration,
        VivaTome,
        VivaTomeCalibration,
    }
}

// The steps of the VivaTome quick calibration, in the order they run; None before the first. The view model keeps one status and message per step, indexed by the step's value.
namespace Zenlelio.Micro.Acquisition.Wizards
{
    public enum VivaTomeQuickCalibrationStep
    {
        None,
        Initialization,
        ExposureTime,
        SnapAcquisition,
        CalibrationFunction,
        GetInitialPowerValue,
        UpdateHardwareSetting,
        GetOptimalLampVoltage,
        AcquireImageForOptimalLampVoltage,
        InterpolateGridPoints,
        Finalization
    }
}

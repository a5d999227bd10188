/*
 * Enumerations for an ApoTome device's grids, grid orientation, hardware versions, slider
 * operation state and status codes, with the grid and status types tagged for localization.
 * ApoTomeGrid and ApoTomeStatus put Undefined at zero, so a default value reads as undefined, but
 * the slider state does not.
 */
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources;

namespace Zenlelio.Micro
{
    [LocalizedEnum(GroupKey = "ApoTomeGrid", ResourcesType = typeof(ResourceStrings))]
    public enum ApoTomeGrid
    {
        Undefined = 0,
        VL,
        VH,
        VD,
        EL,
        EH,
        ED,
        AL,
        AH,
        AD,
        OL,
        OH,
        OD,
        L1,
        M,
        H1,
        IL,
        IM,
        IH,
        WL,
        WM,
        WH,
        // Name that the ApoTome wizard (017) uses as its default grid: acts as the default
        One
    }
    
    public enum ApoTomeGridOrientation
    {
        Horizontal,
        Vertical
    }

    public enum ApoTomeHardwareVersion
    {
        AT1,
        AT2,
        AT3
    }

    public enum ApoTomeSliderOperationState
    {
        /// <summary>
        /// FieldStop is zero, so a default slider state reads as FieldStop rather than Undefined
        /// (2).
        /// </summary>
        FieldStop = 0,
        ApoTome = 1,
        Undefined = 2,
        Outside = 3,
        /// <summary>
        /// ApoTomeReady is 17, leaving a gap after Outside (3), so code that converts raw numbers
        /// must not assume consecutive values.
        /// </summary>
        ApoTomeReady = 17
    }

    [LocalizedEnum]
    public enum ApoTomeStatus
    {
        Undefined,
        UnknownDeviceError,
        SliderDeviceMissing,
        GridChangerDeviceMissing,
        PhaseDeviceMissing,
        FocusDeviceMissing,
        MicroscopeDeviceMissing,
        ObjectiveDeviceMissing,
        ReflectorDeviceMissing,
        OptovarDeviceMissing,
        CameraMissig,
        MicroscopeWrong,
        ObjectiveWrong,
        CameraNotSelected,
        NotCalibrated,
        SliderNotLocked,
        Busy,
        Calibrated,
        UnsupportedCameraAdapter,
        UnsupportedOptovar,
        GridUndefined,
        GridNotConfigured,
        ObjectiveUnsupported,
        FixedDataError,
        RecommendedGridUndefined
    }
}

// Stand-in for the device host's VivaTome 2 device status (calibration state and the part found missing or faulty).
namespace Zenlelio.Micro.Devices.VivaTome2
{
    public enum VivaTome2Status
    {
        Undefined,
        Calibrated,
        NotCalibrated,
        DeviceSwitchedOff,
        UnknownDeviceError,
        MicroscopeNotSupported,
        CamerasNotSupported,
        DevicePresent,
        CameraPresent,
        FilterChangerPresent,
        GridChangerPresent,
        CalibrationChangerPresent,
        DeviceSwitchedPresent,
        ObjectiveChangerPresent
    }
}

// Stand-in for the device host's VivaTome device status.
namespace Zenlelio.Micro.Devices.Mtb
{
    public enum VivaTomeStatus
    {
        Ok,
        NeedCalibration,
        WheelsCalibratedAndDisalignedAfterCalibration
    }
}

// Stand-in for the device host's device manager contract: whoever holds a set of devices (the microscope, a hardware setting) and finds one by its component id.
namespace Zenlelio.Micro.Devices
{
    public interface IDeviceManager
    {
        Device FindDevice(ComponentId componentId);
    }
}

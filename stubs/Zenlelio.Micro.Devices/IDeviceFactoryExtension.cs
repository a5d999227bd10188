// Stand-in for IDeviceFactoryExtension of the device host (absent assembly): the plug-in contract by which a part builds the devices of the component ids it knows.
namespace Zenlelio.Micro.Devices
{
    public interface IDeviceFactoryExtension
    {
        bool IsCreationProhibited(ComponentId componentId);

        Device CreateInstance(ComponentId componentId);
    }
}

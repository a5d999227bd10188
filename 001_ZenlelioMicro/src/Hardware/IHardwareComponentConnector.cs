/*
 * Connector contract that is initialized with a HardwareManager and later uninitialized.
 */
namespace Zenlelio.Micro.Hardware
{
    public interface IHardwareComponentConnector
    {
        void Initialize(HardwareManager manager);
        void Uninitialize();
    }
}

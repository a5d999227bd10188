namespace Zenlelio.Micro.Interface
{
    /// <summary>
    /// The host's distributor of UI services: providers are registered under a service name and
    /// notify their subscribers through it; windows are created by instance type.
    /// </summary>
    public interface IZisUIServiceDistributor
    {
        int RegisterProvider(string service, IZisUIServiceProvider provider, int cookie, int serviceId);
        void UnregisterProvider(int cookie);
        void FireChanged(int cookie);
        void FireListChanged(int cookie);
        int CreateInstance(string instanceType, int instanceId);
        void DestroyInstance(int cookie);
    }
}

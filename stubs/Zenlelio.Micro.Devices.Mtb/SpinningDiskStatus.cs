// Stand-in for the device host's states of a spinning disk.
namespace Zenlelio.Micro.Devices.Mtb
{
    public enum SpinningDiskStatus
    {
        Stopped,
        Stopping,
        Syncing,
        Synced
    }
}

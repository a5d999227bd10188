// Stand-in for the device host's states of a hardware autofocus.
namespace Zenlelio.Micro.Devices.Mtb
{
    public enum AutofocusStatus
    {
        Disabled,
        Standby,
        Running,
        Finished,
        Failed
    }
}

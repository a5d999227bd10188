// Stand-in for the device host's operation modes of a hardware autofocus (speed against precision).
namespace Zenlelio.Micro.Devices.Mtb
{
    public enum AutofocusOperationMode
    {
        Fast,
        Balanced,
        Exact
    }
}

// The autofocus method a user prefers (AutofocusMethodSelection.PrimaryMethod); callers of two versions name the members differently.
namespace Zenlelio.Micro.Devices
{
    public enum AutofocusPrimaryMethod
    {
        SoftwareAutofocus,
        HardwareAutofocus,
    }
}

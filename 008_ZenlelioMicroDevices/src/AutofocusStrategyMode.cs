// How an autofocus run combines the software and the hardware autofocus (AutofocusMethodSelection.GetAutofocusStrategyMode); callers of two versions name the members differently.
namespace Zenlelio.Micro.Devices
{
    public enum AutofocusStrategyMode
    {
        SoftwareAutofocus,
        HardwareAutofocus,
        HardwareAutofocusEnhanced,
        SoftwareAndHardwareAutofocus,
    }
}

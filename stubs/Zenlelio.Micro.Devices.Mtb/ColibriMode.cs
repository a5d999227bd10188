// Stand-in for the device host's LED light source (Colibri) operating modes, as the lamp-mode parameter names them; callers of several versions name the same modes differently.
namespace Zenlelio.Micro.Devices.Mtb
{
    public enum ColibriMode
    {
        Undefined,
        None,
        Off,
        LampMode,
        LedMode,
        LED,
        GatedMode,
        ExternalMode,
        Extern,
        Classic,
        ShutterControl,
        Shutter,
        Ganymede,
        coGated,
        coExternal,
        HighPowerManual,
        Hand,
        Eye,
        HXP
    }
}

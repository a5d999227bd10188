// Stand-in for the device host's Definite Focus states: off, holding the focus (Mode), measuring (Active), or both.
namespace Zenlelio.Micro.Devices.Mtb
{
    public enum DefiniteFocusStatus
    {
        Off,
        Mode,
        Active,
        ModeAndActive
    }
}

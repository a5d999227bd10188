/*
 * The LED state of a slide scanner tray slot.
 */
namespace Zenlelio.Micro.Devices
{
    public enum SlideScannerSlotLEDState
    {
        Off,
        ActuallyLoaded,
    }
}

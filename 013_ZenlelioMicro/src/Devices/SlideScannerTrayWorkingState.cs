/*
 * What a slide scanner tray shows about the work on its slides (TrayItem.UpdateAndGetTrayItemWorkingState).
 */
namespace Zenlelio.Micro.Devices
{
    public enum SlideScannerTrayWorkingState
    {
        Uncertain,
        Idle,
        Busy,
        JobsPending,
        Error,
    }
}

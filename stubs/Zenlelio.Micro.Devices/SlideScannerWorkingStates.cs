// Stand-in for the device host's slide scanner working states: what the scanner is doing, shown on the stand and read back by the scan manager.
namespace Zenlelio.Micro.Devices
{
    public enum SlideScannerWorkingStates
    {
        SlideWorkingState_Idle,
        SlideWorkingState_Initializing,
        SlideWorkingState_Homing,
        SlideWorkingState_Loading,
        SlideWorkingState_Unloading,
        SlideWorkingState_Moving,
        SlideWorkingState_Autofocus,
        SlideWorkingState_Scanning,
        WaitForStart,
        InteractiveMode,
        StopOnError,
        Blocked,
    }
}

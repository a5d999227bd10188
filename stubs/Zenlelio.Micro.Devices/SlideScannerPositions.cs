// Stand-in for the device host's slide scanner positions: where the slide scanner holds the slide it carries; the slides of a tray are counted from Slide1 (16) on, as the scan manager reckons them.
namespace Zenlelio.Micro.Devices
{
    public enum SlideScannerPositions
    {
        Idle = 0,
        // The slide lies under the objective for the scan.
        Scan = 1,
        Slide1 = 16,
        Slide2 = 17,
        Slide3 = 18,
        Slide4 = 19,
        // The slides of a tray in scan position, counted from LeftRow1 on (LeftRow1 + slide - 1, as 013's InteractiveFsm moves them), above the preview positions Slide1.. (16 + slide - 1).
        LeftRow1 = 32,
        CenterRow1 = 33,
        RightRow1 = 34,
        Palette1 = 35,
    }
}

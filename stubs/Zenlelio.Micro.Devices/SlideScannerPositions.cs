// Stand-in for the device host's slide scanner positions: where the slide scanner holds the slide it carries; the slides of a tray are counted from Slide1 (16) on, as the scan manager reckons them.
namespace Zenlelio.Micro.Devices
{
    public enum SlideScannerPositions
    {
        Idle = 0,
        Slide1 = 16,
        Slide2 = 17,
        Slide3 = 18,
        Slide4 = 19,
    }
}

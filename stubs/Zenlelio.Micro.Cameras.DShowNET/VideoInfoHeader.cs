// Stand-in for the DirectShow (Windows video capture) interop that DSCam uses (DShowNET, absent): the video format block (frame rectangles, rates, bitmap header).
using System.Runtime.InteropServices;

namespace Zenlelio.Micro.Cameras.DShowNET
{
    [StructLayout(LayoutKind.Sequential)]
    public class VideoInfoHeader
    {
        public long SrcRect;
        public long SrcRect2;
        public long TargetRect;
        public long TargetRect2;
        public int BitRate;
        public int BitErrorRate;
        public long AvgTimePerFrame;
        public BitmapInfoHeader BmiHeader;
    }
}

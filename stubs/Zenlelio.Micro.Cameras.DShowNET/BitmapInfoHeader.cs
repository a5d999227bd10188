// Stand-in for the DirectShow (Windows video capture) interop that DSCam uses (DShowNET, absent): the bitmap header of a video format.
using System.Runtime.InteropServices;

namespace Zenlelio.Micro.Cameras.DShowNET
{
    [StructLayout(LayoutKind.Sequential)]
    public struct BitmapInfoHeader
    {
        public int Size;
        public int Width;
        public int Height;
        public short Planes;
        public short BitCount;
        public int Compression;
        public int ImageSize;
        public int XPelsPerMeter;
        public int YPelsPerMeter;
        public int ClrUsed;
        public int ClrImportant;
    }
}

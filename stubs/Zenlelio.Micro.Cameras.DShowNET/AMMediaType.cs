// Stand-in for the DirectShow (Windows video capture) interop that DSCam uses (DShowNET, absent): a media type (major type, subtype, format block).
using System;

namespace Zenlelio.Micro.Cameras.DShowNET
{
    public class AMMediaType
    {
        public Guid majorType;
        public Guid subType;
        public Guid formatType;
        public IntPtr formatPtr;
    }
}

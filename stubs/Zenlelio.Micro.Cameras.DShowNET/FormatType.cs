// Stand-in for the DirectShow (Windows video capture) interop that DSCam uses (DShowNET, absent): the format block types (identifiers private to this stand-in).
using System;

namespace Zenlelio.Micro.Cameras.DShowNET
{
    public static class FormatType
    {
        public static readonly Guid VideoInfo = new Guid("1c795138-bfb0-5d88-80b5-09862091f0ce");
    }
}

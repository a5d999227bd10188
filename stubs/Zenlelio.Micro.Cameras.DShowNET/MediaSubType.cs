// Stand-in for the DirectShow (Windows video capture) interop that DSCam uses (DShowNET, absent): the media subtypes (identifiers private to this stand-in).
using System;

namespace Zenlelio.Micro.Cameras.DShowNET
{
    public static class MediaSubType
    {
        public static readonly Guid RGB24 = new Guid("9a9633a2-7d35-5293-916f-081d400c3c41");
    }
}

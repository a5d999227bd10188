// Stand-in for the DirectShow (Windows video capture) interop that DSCam uses (DShowNET, absent): the major media types (identifiers private to this stand-in).
using System;

namespace Zenlelio.Micro.Cameras.DShowNET
{
    public static class MediaType
    {
        public static readonly Guid Video = new Guid("150beb2a-99ab-5fe0-90ce-eb68774961b1");
    }
}

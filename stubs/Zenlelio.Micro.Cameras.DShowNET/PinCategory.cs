// Stand-in for the DirectShow (Windows video capture) interop that DSCam uses (DShowNET, absent): the pin categories (identifiers private to this stand-in).
using System;

namespace Zenlelio.Micro.Cameras.DShowNET
{
    public static class PinCategory
    {
        public static readonly Guid Capture = new Guid("eed288a4-1071-5302-9625-19e513d68203");

        public static readonly Guid Preview = new Guid("82cea80d-e143-54f8-af47-89843ed0e272");
    }
}

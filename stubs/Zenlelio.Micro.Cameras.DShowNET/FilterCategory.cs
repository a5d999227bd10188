// Stand-in for the DirectShow (Windows video capture) interop that DSCam uses (DShowNET, absent): the device categories (identifiers private to this stand-in).
using System;

namespace Zenlelio.Micro.Cameras.DShowNET
{
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("2772279b-552c-5ec1-b6fc-259575046648");
    }
}

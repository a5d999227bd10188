// Stand-in for the DirectShow (Windows video capture) interop that DSCam uses (DShowNET, absent): creating DirectShow COM objects, which cannot be done here.
using System;

namespace Zenlelio.Micro.Cameras.DShowNET
{
    public static class DsBugWO
    {
        public static object CreateDsInstance(ref Guid classId, ref Guid interfaceId)
        {
            throw new NotSupportedException("DirectShow is not available.");
        }
    }
}

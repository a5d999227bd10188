// Stand-in for the DirectShow (Windows video capture) interop that DSCam uses (DShowNET, absent): the class ids of the DirectShow objects (identifiers private to this stand-in).
using System;

namespace Zenlelio.Micro.Cameras.DShowNET
{
    public static class Clsid
    {
        public static readonly Guid FilterGraph = new Guid("7f601392-5285-5d0d-8a94-4c9e7794dd4d");

        public static readonly Guid CaptureGraphBuilder2 = new Guid("8cf10158-c405-58ae-a7c2-bd8061f68765");

        public static readonly Guid SampleGrabber = new Guid("68295354-bec8-5ea4-a915-de7a28d764da");
    }
}

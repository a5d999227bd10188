// Stand-in for the DirectShow (Windows video capture) interop that DSCam uses (DShowNET, absent): a DirectShow filter; nothing here implements it, as DirectShow is not available.
namespace Zenlelio.Micro.Cameras.DShowNET
{
    public interface IBaseFilter
    {
    }
}

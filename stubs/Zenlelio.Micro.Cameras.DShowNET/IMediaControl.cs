// Stand-in for the DirectShow (Windows video capture) interop that DSCam uses (DShowNET, absent): running and stopping a filter graph.
namespace Zenlelio.Micro.Cameras.DShowNET
{
    public interface IMediaControl
    {
        int Run();

        int Stop();
    }
}

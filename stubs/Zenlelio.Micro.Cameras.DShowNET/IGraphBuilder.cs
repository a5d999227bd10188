// Stand-in for the DirectShow (Windows video capture) interop that DSCam uses (DShowNET, absent): the filter graph.
namespace Zenlelio.Micro.Cameras.DShowNET
{
    public interface IGraphBuilder
    {
        int AddFilter(IBaseFilter filter, string name);
    }
}

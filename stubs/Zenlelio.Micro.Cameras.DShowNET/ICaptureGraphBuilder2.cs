// Stand-in for the DirectShow (Windows video capture) interop that DSCam uses (DShowNET, absent): the capture graph builder.
using System;

namespace Zenlelio.Micro.Cameras.DShowNET
{
    public interface ICaptureGraphBuilder2
    {
        int SetFiltergraph(IGraphBuilder graph);

        int RenderStream(ref Guid category, ref Guid mediaType, object source, IBaseFilter compressor, IBaseFilter renderer);

        int FindInterface(ref Guid category, ref Guid mediaType, IBaseFilter filter, ref Guid interfaceId, out object result);
    }
}

// Stand-in for the coclass interface AimImageViewer of the AIM image viewer COM type library (AimImageViewer40, not here): the interface of AimImageViewerClass.
namespace AimImageViewer40
{
    public interface AimImageViewer : IAimImageViewer
    {
    }
}

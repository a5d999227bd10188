// Stand-in for the coclass interface AimImageViewerContext of the AIM image viewer COM type library (AimImageViewer40, not here): the interface of AimImageViewerContextClass.
namespace AimImageViewer40
{
    public interface AimImageViewerContext : IAimImageViewerContext, _IAimImageViewerContextEvents_Event
    {
    }
}

// Stand-in for the coclass interface AimImageViewerContextCoLocalization of the AIM image viewer COM type library (AimImageViewer40, not here): the interface of AimImageViewerContextCoLocalizationClass.
namespace AimImageViewer40
{
    public interface AimImageViewerContextCoLocalization : IAimImageViewerContextCoLocalization
    {
    }
}

// Stand-in for the coclass interface AimImageViewerContextDirectory of the AIM image viewer COM type library (AimImageViewer40, not here): the interface of AimImageViewerContextDirectoryClass.
namespace AimImageViewer40
{
    public interface AimImageViewerContextDirectory : IAimImageViewerContextDirectory
    {
    }
}

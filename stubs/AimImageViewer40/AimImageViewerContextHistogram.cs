// Stand-in for the coclass interface AimImageViewerContextHistogram of the AIM image viewer COM type library (AimImageViewer40, not here): the interface of AimImageViewerContextHistogramClass.
namespace AimImageViewer40
{
    public interface AimImageViewerContextHistogram : IAimImageViewerContextHistogram
    {
    }
}

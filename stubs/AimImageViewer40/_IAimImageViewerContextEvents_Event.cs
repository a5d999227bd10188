// Stand-in for the event interface _IAimImageViewerContextEvents_Event of the AIM image viewer COM type library (AimImageViewer40, not here): the events of _IAimImageViewerContextEvents, which _IAimImageViewerContextEvents_EventProvider implements.
namespace AimImageViewer40
{
    public interface _IAimImageViewerContextEvents_Event
    {
        event _IAimImageViewerContextEvents_AcquisitionLineChangedEventHandler AcquisitionLineChanged;
        event _IAimImageViewerContextEvents_AcquisitionPointChangedEventHandler AcquisitionPointChanged;
        event _IAimImageViewerContextEvents_RangeSelectChangedEventHandler RangeSelectChanged;
        event _IAimImageViewerContextEvents_CropEventHandler Crop;
        event _IAimImageViewerContextEvents_ReuseEventHandler Reuse;
        event _IAimImageViewerContextEvents_OverlayDeleteEventHandler OverlayDelete;
    }
}

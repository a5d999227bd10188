/*
 * The step of the slide scanner's work on one slide that runs now (SlideItem.SlideInternalProcesingState,
 * set by the interactive and preview-scan state machines, shown through
 * InternalSlideProcessingStateConverter), in the order in which a slide passes them.
 */
namespace Zenlelio.Micro.Acquisition.Tiles
{
    public enum InternalSlideProcessingState
    {
        State_Loading,
        State_Positioning,
        State_LabelAcquisition,
        State_PreviewShading,
        State_PreviewAcquisition,
        State_PrescanAcquisition,
        State_RAC,
        State_TissueDetection,
        State_CoarseFocusMap,
        State_FineFocusMap,
        State_Scan,
        State_OfflineStitching,
    }
}

/*
 * Maps each InternalSlideProcessingState value to display text by asking the shared Localizer for
 * an entry under one fixed group. The method keeps no state of its own, so callers may use it in
 * any order.
 */
using Zenlelio.Micro.Acquisition.Tiles;

namespace Zenlelio.Micro.Acquisition
{
    public static class InternalSlideProcessingStateConverter
    {
        /// <summary>
        /// Each case passes the group, a resource key and a lowercase English phrase. Keys are
        /// written out as strings, so renaming an enum member does not change the key a translation
        /// file must hold.
        /// </summary>
        public static string ToString(InternalSlideProcessingState value)
        {
            switch (value)
            {
                case InternalSlideProcessingState.State_Loading:
                    return Localizer.Instance.GetGroupedString("PolluxSlidesViewControl", "Loading", "loading");

                case InternalSlideProcessingState.State_Positioning:
                    return Localizer.Instance.GetGroupedString("PolluxSlidesViewControl", "Positioning", "positioning");

                case InternalSlideProcessingState.State_LabelAcquisition:
                    return Localizer.Instance.GetGroupedString("PolluxSlidesViewControl", "LabelAcquisition", "label acquisition");

                case InternalSlideProcessingState.State_PreviewShading:
                    return Localizer.Instance.GetGroupedString("PolluxSlidesViewControl", "PreviewShading", "preview shading");

                case InternalSlideProcessingState.State_PreviewAcquisition:
                    return Localizer.Instance.GetGroupedString("PolluxSlidesViewControl", "PreviewAcquisition", "preview acquisition");

                case InternalSlideProcessingState.State_TissueDetection:
                    return Localizer.Instance.GetGroupedString("PolluxSlidesViewControl", "TissueDetection", "tissue detection");

                case InternalSlideProcessingState.State_CoarseFocusMap:
                    return Localizer.Instance.GetGroupedString("PolluxSlidesViewControl", "CoarseFocusMap", "coarse focus map");

                case InternalSlideProcessingState.State_FineFocusMap:
                    return Localizer.Instance.GetGroupedString("PolluxSlidesViewControl", "FineFocusMap", "fine focus map");

                // State_Scan is looked up under the key "Scanning", not "Scan", so translations
                // for this stage must use that key.
                case InternalSlideProcessingState.State_Scan:
                    return Localizer.Instance.GetGroupedString("PolluxSlidesViewControl", "Scanning", "scanning");

                case InternalSlideProcessingState.State_PrescanAcquisition:
                    return Localizer.Instance.GetGroupedString("PolluxSlidesViewControl", "PrescanAcquisition", "prescan acquisition");

                case InternalSlideProcessingState.State_OfflineStitching:
                    return Localizer.Instance.GetGroupedString("PolluxSlidesViewControl", "OfflineStitching", "offline stitching");

                // Any value without its own case lands here and gets the "Unknown" entry rather
                // than an exception. That includes a stage added to the enum later or an integer
                // cast to the enum.
                default:
                    return Localizer.Instance.GetGroupedString("PolluxSlidesViewControl", "Unknown", "unknown");
            }
        }
    }
}

/*
 * Lists the internal processing states of a slide: loading, positioning, label, preview shading
 * and preview, tissue detection, coarse and fine focus maps, scan, prescan and offline stitching,
 * with State_Unknown last. The values are numbered implicitly from 0 in declaration order.
 * State_Loading is therefore the default of an unset field, and inserting a member shifts every
 * later number.
 */
namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// Definition of all internal slide states
    /// </summary>
    public enum InternalSlideProcessingState
    {
        /// <summary>
        /// Loading- slide loading
        /// </summary>
        State_Loading,
        /// <summary>
        /// Positioning- slide positioning
        /// </summary>
        State_Positioning,
        /// <summary>
        /// LabelAcquisition- image acqusition of label
        /// </summary>
        State_LabelAcquisition,
        /// <summary>
        /// PreviewShading- overview to set before to perform preview acquisition
        /// </summary>
        State_PreviewShading,
        /// <summary>
        /// PreviewAcquisition- fluorescence tissue detection, image acquisition of slide preview 
        /// </summary>
        State_PreviewAcquisition,
        /// <summary>
        /// TissueDetection- brightfield tissue detection
        /// </summary>
        State_TissueDetection,
        /// <summary>
        /// CoarseFocusMap- shading image acquisition, contour detection and coarse focus map
        /// </summary>
        State_CoarseFocusMap,
        /// <summary>
        /// FineFocusMap- fine focus map, fine focus offset detection, z shift detection,
        /// and calculation of stripes and changepoints
        /// </summary>
        State_FineFocusMap,
        /// <summary>
        /// Scan- image acquisition
        /// </summary>
        State_Scan,
        /// <summary>
        /// State_PrescanAcquisition comes after State_Scan (8), so its implicit value is 9;
        /// comparing states by number reflects only this declared order.
        /// </summary>
        State_PrescanAcquisition,
        /// <summary>
        /// OfflineStitching- offline stitching
        /// </summary>
        State_OfflineStitching,
        /// <summary>
        /// Unknown- unknown
        /// </summary>
        State_Unknown,
        /// <summary>
        /// RAC- coarse acquisition of the prescan (named by the prescan state machine)
        /// </summary>
        State_RAC
    }
}

/*
 * Defines the state symbols shown for a slide, from stopped and new through preview and scan
 * progress to finished or error. Because the enum is serializable, a stored slide keeps its state
 * as a number, so the order of the members must not change.
 */
using System;

namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// Definition of the slide symbols
    /// </summary>
    [Serializable]
    public enum SlideState
    {
        /// <summary>
        /// Slide_Stopped- an error occured
        /// </summary>
        Slide_Stopped,
        /// <summary>
        /// Slide_New- the slide has to be viewed or it is in the tasklist
        /// </summary>
        Slide_New,
        /// <summary>
        /// Slide_Preview_InWork- the tissue detection, the fine focus map or the 
        /// scan has to be deleted
        /// </summary>
        Slide_Preview_InWork,
        /// <summary>
        /// Slide_InputRequired- the slide has to be previewed again
        /// </summary>
        Slide_InputRequired,
        /// <summary>
        /// Slide_Previewed- the slide can be selected for a scan
        /// </summary>
        Slide_Previewed,
        /// <summary>
        /// Slide_Scan_InWork- the slide can be removed, it can only be selected for a quick scan
        /// </summary>
        Slide_Scan_InWork,
        /// <summary>
        /// Slide_Finished- the slide can be removed
        /// </summary>
        Slide_Finished,
        /// <summary>
        /// Slide_Error is the last value (7). It is separate from Slide_Stopped, which is 0 and
        /// therefore the default of an unset field.
        /// </summary>
        Slide_Error
    }
}

/*
 * Registers, through the PlugIn attribute, a TrackDetectionModeSetup subtype paired with
 * WfTrackDetectionMode; it adds no state of its own, so cloning only creates a new instance.
 */
using Zenlelio.Micro;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// The setup to serialize the selected acquisition mode.
    /// </summary>
    [PlugIn(typeof (TrackDetectionModeSetup), typeof (WfTrackDetectionMode))]
    public class WfTrackDetectionModeSetup : TrackDetectionModeSetup
    {
        #region methods

        /// <summary>
        /// Returns a copy of this setup.
        /// </summary>
        /// <returns> The copy of this setup. </returns>
        public override object Clone()
        {
            // No SetClone call is made, so the copy starts from constructor defaults rather than
            // from this instance's base values.
            return new WfTrackDetectionModeSetup();
        }

        #endregion methods
    }
}

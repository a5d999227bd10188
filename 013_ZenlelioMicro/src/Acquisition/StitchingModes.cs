using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// Definition of the stitching modes
    /// </summary>
	[LocalizedEnum(GroupKey = "StitchingModes")]
    public enum StitchingModes
    {
        /// <summary>
        /// No stitching
        /// </summary>
        None,

        /// <summary>
        /// Stitching during the scan
        /// </summary>
        Online,

        /// <summary>
        /// Stitching after the scan
        /// </summary>
        Offline,
    }
}

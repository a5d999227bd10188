using System;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// Defines on which images the fluorescence tissue detection is performed
    /// </summary>
    [Serializable]
    [LocalizedEnum(GroupKey = "SlideScannerTDFluoThresholdBase")]
    public enum TDFluoThresholdBase
    {
        /// <summary>
        /// Preview- on preview images
        /// </summary>
        Preview,

        /// <summary>
        /// Prescan- on prescan images (low resolution)
        /// </summary>
        Prescan,

        // The name the slide scanner's scan profile (of another version) uses for no threshold base
        None
    }
}

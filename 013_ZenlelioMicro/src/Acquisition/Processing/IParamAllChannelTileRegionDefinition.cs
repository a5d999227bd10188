using System.Collections.Generic;
using System.Windows;
using Zenlelio.Micro.Acquisition;

namespace Zenlelio.Micro.Acquisition.Processing
{
    /// <summary>
	/// 1. used in online stitching and
	/// 2. for computation of the overall tile region dependently on all channels
	/// during offline acquisition.
	/// </summary>
    public interface IParamAllChannelTileRegionDefinition
    {
        ///all total magnifications for each channel pair.
        IList<double> TotalMagnifications { get; set; }
        /// all slide pixel distances for each channel pair.
        IList<Size> ImagePixelDistances { get; set; }
        /// tile region dependent on all channels used for calibration of a shiftmap
        TileRegion TileRegion { get; set; }
    }
}

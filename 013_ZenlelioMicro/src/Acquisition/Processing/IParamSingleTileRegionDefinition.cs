using System.Windows;
using Zenlelio.Micro.Acquisition;

namespace Zenlelio.Micro.Acquisition.Processing
{
    /// <summary>
    /// 1. used in online stitching and
    /// 2. for computation of the overall tile region dependently offline 
    /// during offline acquisition.
    /// </summary>
    public interface IParamSingleTileRegionDefinition
    {
        /// total magnification for transformation.
        double TotalMagnification { get; set; }

        /// slide pixel distance for transformation.
        Size ImagePixelDistance { get; set; }

        /// tile region needed for calibration
        ITileRegionInfo TileRegion { get; set; }
    }
}

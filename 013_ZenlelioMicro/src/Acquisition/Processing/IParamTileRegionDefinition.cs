using System.Collections.Generic;
using System.Windows;

namespace Zenlelio.Micro.Acquisition.Processing
{
    ///Defines the contract how to configure the tile region.
    public interface IParamTileRegionDefinition
    {
        ///total magnifications for all provided channels.
        IList<double> TotalMagnifications { get; set; }
        /// slide pixel distance for all provided channels.
        IList<Size> ImagePixelDistances { get; set; }
        /// tile regions for each S index.
        IDictionary<int, ITileRegionInfo> TileRegionsForSIndex{ get; set; }
        /// extended information object holder - image items. 
        ExperimentInfo ExperimentInfo { get; set; }
    }
}

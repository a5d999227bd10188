/*
 * Information that filters attach to a processing item along a processing graph: where the item
 * lies in the tile grid, the bounds of the whole acquisition, the bounds a dispatch filter routed
 * it by, the collection it belongs to, and its pyramid level and logical size.
 */
using System.Drawing;
using CyriTix;

namespace Zenlelio.Micro.Acquisition.Processing
{
    public class ProcessingItemTags
    {
        public ProcessingItemTags()
        {
            this.TileLocation = RowCol.Empty;
        }

        public RowCol TileLocation { get; set; }

        public SubsetBounds FullAcquisitionBounds { get; set; }

        public SubsetBounds DispatchedBounds { get; set; }

        public SubsetBounds CollectionKey { get; set; }

        public int PyramidLevel { get; set; }

        public Size LogicalSize { get; set; }

        public override string ToString()
        {
            return string.Format("Tile={0} Level={1}", this.TileLocation, this.PyramidLevel);
        }
    }
}

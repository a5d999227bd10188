/*
 * Identifies the region that a tile position belongs to: the region's id, name and scan index
 * (its scene number), copied when the positions are calculated.
 */
namespace Zenlelio.Micro.Acquisition
{
    public class TileRegionInfo
    {
        public TileRegionInfo(long id, string name, int scanIndex)
        {
            Id = id;
            Name = name;
            ScanIndex = scanIndex;
        }

        public long Id { get; private set; }

        public string Name { get; private set; }

        public int ScanIndex { get; private set; }

        public override string ToString()
        {
            return string.Format("{0} (Id {1}, ScanIndex {2})", Name, Id, ScanIndex);
        }
    }
}

/*
 * One stage position (micrometres) at which a tile is acquired, with its 1-based scan index within
 * its region, how it is approached, and the region it belongs to.
 */
using System.Globalization;

namespace Zenlelio.Micro.Acquisition
{
    public class TilePosition
    {
        public TilePosition(double x, double y, double z, int scanIndex)
            : this(x, y, z, scanIndex, TilePositionModes.Default, null)
        {
        }

        public TilePosition(double x, double y, double z, int scanIndex, TilePositionModes modes, TileRegionInfo regionInfo)
        {
            X = x;
            Y = y;
            Z = z;
            ScanIndex = scanIndex;
            Modes = modes;
            RegionInfo = regionInfo ?? new TileRegionInfo(0, string.Empty, 0);
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        public int ScanIndex { get; set; }

        public TilePositionModes Modes { get; set; }

        public TileRegionInfo RegionInfo { get; set; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "#{0} ({1}; {2}; {3})", ScanIndex, X, Y, Z);
        }
    }
}

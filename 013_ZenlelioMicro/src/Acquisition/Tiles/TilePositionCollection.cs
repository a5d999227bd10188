/*
 * The tile positions of one region, in acquisition order.
 */
using System.Collections.Generic;

namespace Zenlelio.Micro.Acquisition
{
    public class TilePositionCollection : List<TilePosition>
    {
        public TilePositionCollection()
        {
        }

        public TilePositionCollection(IEnumerable<TilePosition> positions)
            : base(positions)
        {
        }
    }
}

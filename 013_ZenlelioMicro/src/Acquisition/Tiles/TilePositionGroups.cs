/*
 * The tile positions of a sample holder, one group a region, as SampleHolder.CalculateTilePositions
 * returns them.
 */
using System.Collections.Generic;

namespace Zenlelio.Micro.Acquisition
{
    public class TilePositionGroups
    {
        public TilePositionGroups()
        {
            PositionGroups = new List<TilePositionCollection>();
        }

        public IList<TilePositionCollection> PositionGroups { get; private set; }
    }
}

/*
 * The tiles dimension of an acquisition block: whether the block acquires its regions as tiles.
 * The tiles setup view keeps its activation in step with the regions setup; the tiles themselves
 * are laid out by the regions setup's sample holder.
 */
using System;
using CyriTix;

namespace Zenlelio.Micro.Acquisition
{
    [Serializable]
    public class TilesSetup : DimensionSetup
    {
        public override ImageDimensionRange GetExpectedRange()
        {
            // The number of tiles is known only when the positions are calculated at run time.
            return null;
        }
    }
}

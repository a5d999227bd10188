/*
 * One row of the tiles of a tile region, from the left.
 */
using System.Collections.Generic;

namespace Zenlelio.Micro.Acquisition
{
    public class TileCollection : List<Tile>
    {
    }
}

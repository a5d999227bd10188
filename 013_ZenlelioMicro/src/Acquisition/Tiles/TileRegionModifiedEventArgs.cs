/*
 * Tells which tile region of a sample holder was changed (for example lost its support points).
 */
using System;

namespace Zenlelio.Micro.Acquisition
{
    public class TileRegionModifiedEventArgs : EventArgs
    {
        public TileRegionModifiedEventArgs(TileRegion tileRegion)
        {
            TileRegion = tileRegion;
        }

        public TileRegion TileRegion { get; private set; }
    }
}

/*
 * Tells which single tile region array of a sample holder was filled or lost its positions.
 */
using System;

namespace Zenlelio.Micro.Acquisition
{
    public class SingleTileRegionArrayModifiedEventArgs : EventArgs
    {
        public SingleTileRegionArrayModifiedEventArgs(SingleTileRegionArray array)
        {
            Array = array;
        }

        public SingleTileRegionArray Array { get; private set; }
    }
}

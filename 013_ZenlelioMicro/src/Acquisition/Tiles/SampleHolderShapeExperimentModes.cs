/*
 * What a shape of the sample holder template is filled with in the tiles experiment: a tile
 * region, a single tile region, or both.
 */
using System;

namespace Zenlelio.Micro.Acquisition
{
    [Flags]
    public enum SampleHolderShapeExperimentModes
    {
        None = 0,
        TileRegion = 1,
        SingleTileRegion = 2,
    }
}

/*
 * How the acquisition engine moves to and acquires one tile position.
 */
using System;

namespace Zenlelio.Micro.Acquisition
{
    [Flags]
    public enum TilePositionModes
    {
        Default = 0,
        /// <summary>The stage approaches the position from one side to rule out backlash.</summary>
        UsePreciseXYApproach = 1,
        /// <summary>The tile was acquired in light sheet mode.</summary>
        AccquiredInLightSheetMode = 2,
    }
}

/*
 * This is a flags enum, so CumulatedPositions | SinglePositions (value 3) asks for both kinds of
 * update, and None (0) asks for neither.
 */
using System;

namespace Zenlelio.Micro.Acquisition
{
    [Flags]
    public enum PositionedRegionsUpdateMode
    {
        None = 0,
        CumulatedPositions = 1,
        SinglePositions = 2,
    }
}

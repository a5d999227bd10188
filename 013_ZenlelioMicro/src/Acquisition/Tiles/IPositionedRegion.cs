/*
 * Something placed on the sample holder at a stage position with a focus Z: a tile region, a
 * single tile region or a support point. The focus strategies move to its centre and store the Z
 * they find on it.
 */
using System;
using System.Windows;

namespace Zenlelio.Micro.Acquisition
{
    public interface IPositionedRegion : ICloneable
    {
        Point CenterPosition { get; }

        double X { get; }

        double Y { get; }

        double Z { get; set; }
    }
}

/*
 * Declares an internal contract that turns a tile position collection, a region and a tile size
 * into a list of 3D tile centers.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Zenlelio.Micro.Acquisition
{
  internal interface ICalculateTileCenters
  {
    IList<Point3D> CalculateTileCenters(TilePositionCollection collection, TileRegion region, Size tileSize);
  } // ICalculateTileCenters
} // Zenlelio.Micro.Acquisition

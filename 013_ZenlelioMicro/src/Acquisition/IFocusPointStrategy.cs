using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition
{
  /// <summary>
  /// Provides means to determine 3d focus points for a list of single tile regions.
  /// </summary>
  public interface IFocusPointStrategy
  {
    /// <summary>
    /// Determines a number of focus points from a list of tile regions.
    /// </summary>
    /// <param name="tileRegions">A list of tile region start centers - they must be clustered by single regions for some reasonable mathematical use.</param>
    /// <param name="tileSize">Simply the size of a single tile.</param>
    /// <returns>
    /// Focus points that are distributed over the total area of the tile regions.
    /// </returns>
    IEnumerable<Point3D> CalculateFocusPoints([NotNull] IEnumerable<IList<Point3D>> tileRegions, Size tileSize);
  } // IFocusPointStrategy
} // Zenlelio.Micro.Acquisition

/*
 * Geometry tests of the tile regions: whether an area of the stage touches a region's contour.
 */
using System.Windows;
using System.Windows.Media;

namespace Zenlelio.Micro.Acquisition
{
    public static class TilesGeometryHelper
    {
        /// <summary>
        /// True when <paramref name="rect"/> and the area of <paramref name="geometry"/> have a part in common.
        /// </summary>
        public static bool IntersectsGeometry(Geometry geometry, Rect rect)
        {
            if (geometry == null || rect.IsEmpty)
            {
                return false;
            }

            return geometry.FillContainsWithDetail(new RectangleGeometry(rect)) != IntersectionDetail.Empty;
        }
    }
}

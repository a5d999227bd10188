/*
 * Stores the four corners of a rotated quadrilateral and computes their axis-aligned bounding box
 * once, when the object is constructed.
 */
using System.Linq;
using System.Windows;

namespace Zenlelio.Micro.Processing
{
    class RotatedRect
    {
        readonly Rect boundingBox;
        readonly Point[] p;

        public RotatedRect(Point a, Point b, Point c, Point d)
        {
            p = new Point[] { a, b, c, d };
            double minx = p.Min(point => point.X);
            double miny = p.Min(point => point.Y);
            double maxx = p.Max(point => point.X);
            double maxy = p.Max(point => point.Y);
            // For corners (0,1), (1,0), (2,1) and (1,2), the minimums are 0,0 and the maximums
            // 2,2, giving Rect(0,0,2,2); the width and height are never negative.
            boundingBox = new Rect(minx, miny, maxx - minx, maxy - miny);
        }

        public Rect BoundingBox
        {
            get { return boundingBox; }
        }

        /// <summary>
        /// Returns the stored array itself, so changing its elements does not update BoundingBox.
        /// </summary>
        public Point[] RotatedQuadPoints
        {
            get { return p; }
        }
    }
}

/*
 * Pairs a meeting point with the InterLine reached through it. InterLine keeps lists of these and,
 * after choosing one, continues on its IntersectionLine from its IntersectionPoint. Both values
 * are set at construction and stay writable.
 */
using System.Windows;

namespace Zenlelio.Micro.Graphics
{
    public class Intersection
    {
        private Point intersectionPoint;
        private InterLine intersectionLine;

        public Intersection(InterLine line, Point point)
        {
            intersectionLine = line;
            intersectionPoint = point;
        }

        public InterLine IntersectionLine
        {
            get
            {
                return intersectionLine;
            }

            set { intersectionLine = value; }
        }

        public Point IntersectionPoint
        {
            get
            {
                return intersectionPoint;
            }

            set { intersectionPoint = value; }
        }
    }
}

// Stand-in for WPF's System.Windows.Media.PointCollection under Mono (runtime only): an ordered list of points (the display mapping's spline points).
using System.Collections;
using System.Collections.Generic;
using System.Windows;

namespace System.Windows.Media
{
    /// <summary>
    /// Unlike WPF's, this collection offers only Count, the indexer, Add, Clear, Clone and
    /// enumeration: no Insert, Remove, Contains or Parse.
    /// </summary>
    public sealed class PointCollection : Freezable, IEnumerable<Point>
    {
        private readonly List<Point> points;

        public PointCollection()
        {
            points = new List<Point>();
        }

        public PointCollection(int capacity)
        {
            points = new List<Point>(capacity);
        }

        public PointCollection(IEnumerable<Point> collection)
        {
            points = new List<Point>(collection);
        }

        public int Count
        {
            get { return points.Count; }
        }

        public Point this[int index]
        {
            get { return points[index]; }
            set { points[index] = value; }
        }

        public void Add(Point value)
        {
            points.Add(value);
        }

        public void Clear()
        {
            points.Clear();
        }

        public new PointCollection Clone()
        {
            return new PointCollection(points);
        }

        IEnumerator<Point> IEnumerable<Point>.GetEnumerator()
        {
            return points.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return points.GetEnumerator();
        }

        protected override Freezable CreateInstanceCore()
        {
            return new PointCollection();
        }
    }
}

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// The points of a shape, raising a change on every edit.
    /// </summary>
    public class ObservablePointCollection : ObservableCollection<Point>
    {
        /// <summary>
        /// Creates an empty collection.
        /// </summary>
        public ObservablePointCollection()
        {
        }

        /// <summary>
        /// Creates a collection with the given points.
        /// </summary>
        public ObservablePointCollection(IEnumerable<Point> points)
            : base(points)
        {
        }
    }
}

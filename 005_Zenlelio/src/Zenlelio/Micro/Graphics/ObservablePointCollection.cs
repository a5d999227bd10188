using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using Zenlelio.Micro.Utilities;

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

        /// <summary>
        /// Reads points written as "x,y x,y …" in the invariant culture; a missing coordinate throws a
        /// <see cref="FormatException"/>.
        /// </summary>
        public static ObservablePointCollection Parse(string source)
        {
            var culture = CultureInfo.InvariantCulture;
            var tokenizer = new TokenizerHelper(source, culture);
            var result = new ObservablePointCollection();
            try
            {
                while (tokenizer.NextToken())
                {
                    double x = Convert.ToDouble(tokenizer.GetCurrentToken(), culture);
                    double y = Convert.ToDouble(tokenizer.NextTokenRequired(), culture);
                    result.Add(new Point(x, y));
                }
            }
            catch (InvalidOperationException ex)
            {
                throw new FormatException(ex.Message, ex);
            }

            return result;
        }
    }
}

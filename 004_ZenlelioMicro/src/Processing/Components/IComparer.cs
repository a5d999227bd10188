/*
 * Orders images and subset bounds by where they start along chosen dimensions. BoundsComparer
 * compares a single dimension, and its factory methods wrap one per requested dimension inside a
 * CompositeComparer. Later dimensions therefore only break ties left by earlier ones.
 */
namespace Zenlelio.Micro.Processing.Components
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    using CyriTix;

    public class CompositeComparer<T> : IComparer<T>
    {
        private readonly ReadOnlyCollection<IComparer<T>> comparers;

        public CompositeComparer(params IComparer<T>[] comparers)
        {
            if (comparers == null)
            {
                throw new ArgumentNullException("comparers");
            }

            // Copies the array so that changes the caller later makes to it cannot alter the
            // comparison order.
            this.comparers = new ReadOnlyCollection<IComparer<T>>((IComparer<T>[])comparers.Clone());
        }

        public ReadOnlyCollection<IComparer<T>> ComponentComparers
        {
            get { return this.comparers; }
        }

        /// <summary>
        /// Returns the result of the first comparer that sees a difference, so earlier comparers
        /// take priority. With no comparers, every pair compares equal.
        /// </summary>
        public int Compare(T x, T y)
        {
            var result = 0;
            foreach (var comparer in this.comparers)
            {
                result = comparer.Compare(x, y);
                if (result != 0)
                {
                    break;
                }
            }

            return result;
        }
    }

    public class BoundsComparer : IComparer<SubsetBounds>, IComparer<ImageAccessor>
    {
        private readonly ImageDimension dimension;

        public BoundsComparer(ImageDimension dimension)
        {
            // None names no dimension to read a start from, so it is refused here rather than at
            // comparison time.
            if (dimension == ImageDimension.None)
            {
                throw new ArgumentOutOfRangeException("dimension");
            }

            this.dimension = dimension;
        }

        public ImageDimension Dimension
        {
            get { return this.dimension; }
        }

        /// <summary>
        /// Orders by sortDimensions[0], then by the next dimension among items that tie, and so on.
        /// Null and empty arrays are rejected because an empty composite would call every pair
        /// equal.
        /// </summary>
        public static IComparer<SubsetBounds> GetComparer(params ImageDimension[] sortDimensions)
        {
            if (sortDimensions == null)
            {
                throw new ArgumentNullException("sortDimensions");
            }

            if (!sortDimensions.Any())
            {
                throw new ArgumentException("You must specify at least one dimension.", "sortDimensions");
            }

            var comparers = sortDimensions.Select(d => new BoundsComparer(d)).ToArray();
            return new CompositeComparer<SubsetBounds>(comparers);
        }

        public static IComparer<ImageAccessor> GetImageComparer(params ImageDimension[] sortDimensions)
        {
            if (sortDimensions == null)
            {
                throw new ArgumentNullException("sortDimensions");
            }

            if (!sortDimensions.Any())
            {
                throw new ArgumentException("You must specify at least one dimension.", "sortDimensions");
            }

            var comparers = sortDimensions.Select(d => new BoundsComparer(d)).ToArray();
            return new CompositeComparer<ImageAccessor>(comparers);
        }

        public int Compare(SubsetBounds x, SubsetBounds y)
        {
            if (ReferenceEquals(x, y))
            {
                return 0;
            }

            // A null sorts before any non-null value; two nulls have already returned 0 through
            // the reference check.
            return x == null ? -1 : y == null ? 1 : this.CompareCore(x, y);
        }

        public int Compare(ImageAccessor x, ImageAccessor y)
        {
            if (ReferenceEquals(x, y))
            {
                return 0;
            }

            // Same null ordering as the bounds overload. Each image's bounds are fetched on every
            // comparison.
            return x == null ? -1 : y == null ? 1 : this.CompareCore(x.GetBounds(), y.GetBounds());
        }

        /// <summary>
        /// Bounds that are not valid in this dimension sort before valid ones and tie with each
        /// other. Otherwise the starts decide, so a start of 3 against a start of 5 gives a
        /// negative result.
        /// </summary>
        private int CompareCore(SubsetBounds x, SubsetBounds y)
        {
            if (!x.GetValid(this.dimension))
            {
                return y.GetValid(this.dimension) ? -1 : 0;
            }

            if (!y.GetValid(this.dimension))
            {
                return 1;
            }

            return x.GetStart(this.dimension).CompareTo(y.GetStart(this.dimension));
        }
    }
}

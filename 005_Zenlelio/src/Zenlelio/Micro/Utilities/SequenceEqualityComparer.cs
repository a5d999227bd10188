namespace Zenlelio.Micro.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Zenlelio.Micro.Reflection;

    /// <summary>
    /// Implements an equality comparer for sequences using an item level comparer.
    /// </summary>
    /// <remarks>Ordering of items in the sequences does matter when comparing.</remarks>
    /// <typeparam name="TItem">The item type.</typeparam>
    public class SequenceEqualityComparer<TItem>
        : IEqualityComparer<IEnumerable<TItem>>
    {
        /// <summary>
        /// Lazy builds the default instance with the parameterless constructor, so it compares
        /// items with EqualityComparer&lt;TItem&gt;.Default.
        /// </summary>
        private static readonly Lazy<SequenceEqualityComparer<TItem>> defaultInstance = new Lazy<SequenceEqualityComparer<TItem>>();

        /// <summary>The item level comparer.</summary>
        [NotNull]
        private readonly IEqualityComparer<TItem> itemComparer;

        /// <summary>
        /// Initializes a new instance of the SequenceEqualityComparer class.
        /// </summary>
        /// <remarks>Use equality comparer sequences of <c>TItem</c>.</remarks>
        public SequenceEqualityComparer()
                : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the SequenceEqualityComparer class.
        /// </summary>
        /// <param name="itemComparer">The item level comparer. If this item is <c>null</c> the default equality comparer will be used.</param>
        public SequenceEqualityComparer(IEqualityComparer<TItem> itemComparer)
        {
            this.itemComparer = itemComparer ?? EqualityComparer<TItem>.Default;
        }

        /// <summary>
        /// Gets the default instance for the sequence equality comparer.
        /// </summary>
        public static IEqualityComparer<IEnumerable<TItem>> Default => defaultInstance.Value;

        /// <summary>Returns true if both sequences are equal (taking the order into consideration).</summary>
        public bool Equals(IEnumerable<TItem> x, IEnumerable<TItem> y)
        {
            // Two null sequences count as equal here, while one null and one non-null count as
            // unequal below.
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }

            // Items are compared pairwise in order, so the same items in a different order or with
            // different lengths are unequal.
            return x.SequenceEqual(y, this.itemComparer);
        }

        public int GetHashCode(IEnumerable<TItem> obj)
        {
            if (obj == null)
            {
                // Unlike Equals, a null sequence has no hash code and throws.
                throw new ArgumentNullException(nameof(obj));
            }

            // An empty sequence hashes to the seed 17; the sequence is enumerated once per call.
            return obj.Aggregate(17, this.GetHashCode);
        }

        private int GetHashCode(int current, TItem item)
        {
            // Null items contribute 0 so the item comparer never sees null; e.g. items hashing to
            // 5 then 2 give (37*17+5)*37+2 = 23460. Overflow wraps silently in an unchecked
            // context.
            return 37 * current + (item == null ? 0 : this.itemComparer.GetHashCode(item));
        }
    }
}

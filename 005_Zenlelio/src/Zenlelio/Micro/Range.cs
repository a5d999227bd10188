using System;
using System.Globalization;

namespace Zenlelio.Micro
{
    /// <summary>
    /// Represents a contiguous range of values. The range is defined by a minimum and
    /// maximum value, which determine whether a value lies within the range.
    /// </summary>
    /// <typeparam name="T">The type of value to be found in the range. Must implement IComparable.</typeparam>
    public struct Range<T> where T : IComparable<T>
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        public Range(T min, T max)
        {
            // Equal bounds are allowed and form a range holding one value.
            if (max.CompareTo(min) < 0)
            {
                var exceptionMessage = string.Format(CultureInfo.InvariantCulture, "Max ({0}) must be greater or equal to min ({1}).", max, min);
                throw new ArgumentOutOfRangeException(paramName: nameof(max), actualValue: max, message: exceptionMessage);
            }

            this.Min = min;
            this.Max = max;
        }

        /// <summary>
        /// The minimum value defining the range.
        /// </summary>
        public T Min { get; }

        /// <summary>
        /// The maximum value defining the range.
        /// </summary>
        public T Max { get; }

        /// <summary>
        /// Whether the value belongs to this range, i.e. lies between min and max. Min and max are included in the range.
        /// </summary>
        public bool Contains(T value)
        {
            // Both ends are inclusive, e.g. [2, 5] contains 2 and 5.
            return (value.CompareTo(this.Min) >= 0) && (value.CompareTo(this.Max) <= 0);
        }

        /// <summary>
        /// Determines if the complete range lies within this range.
        /// </summary>
        public bool Contains(Range<T> other)
        {
            // Both ends lying inside is enough, because a range is contiguous.
            return this.Contains(other.Min) && this.Contains(other.Max);
        }

        /// <summary>
        /// Determines if two ranges intersect.
        /// </summary>
        public bool Intersects(Range<T> other)
        {
            // The third test covers this range lying wholly inside other, e.g. [3, 4] against [1,
            // 10], where neither end of other is inside this.
            return this.Contains(other.Min) || this.Contains(other.Max) || other.Contains(this);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "[Min = {0}, Max = {1}]", this.Min, this.Max);
        }
    }

    /// <summary>
    /// Helper methods to create instances of the structure <see cref="Range<T>"/>.
    /// </summary>
    public static class Range
    {
        /// <summary>
        /// Creates a new <see cref="Range<T>"/> instance for the given type and initializes
        /// it with <paramref name="min"/> and <paramref name="max"/>.
        /// </summary>
        /// <typeparam name="T">
        /// The type of value to be found in the range. Must implement <see cref="System.IComparable{T}"/>.
        /// </typeparam>
        /// <param name="min">The minimum value defining the range.</param>
        /// <param name="max">The maximum value defining the range.</param>
        public static Range<T> Create<T>(T min, T max) where T : IComparable<T>
        {
            return new Range<T>(min, max);
        }

        /// <summary>
        /// Creates the empty range, whose minimum and maximum are the default value of <typeparamref name="T"/>.
        /// </summary>
        public static Range<T> Zero<T>() where T : IComparable<T>
        {
            return new Range<T>(default(T), default(T));
        }
    }
}

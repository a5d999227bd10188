using System.Collections.Generic;

namespace CyriTix
{
    /// <summary>
    /// Compares subset bounds for equality
    /// </summary>
    public class SubsetBoundsEqualityComparer : EqualityComparer<SubsetBounds>
    {

        /// <summary>
        /// When overridden in a derived class, determines whether two objects of type <typeparamref name="SubsetBounds" /> are equal.
        /// </summary>
        /// <returns>true if the specified objects are equal; otherwise, false.</returns>
        /// <param name="x">The first object of type <paramref name="SubsetBounds" /> to compare.</param>
        /// <param name="y">The second object of type <paramref name="SubsetBounds" /> to compare.</param>
        public override bool Equals(SubsetBounds x, SubsetBounds y)
        {
            // x must not be null; a null first argument throws instead of returning false.
            return x.Matches(y, SubsetComparisonMode.Default);
        }

        /// <summary>
        /// Returns a hash code for the specified object.
        /// </summary>
        /// <returns>A hash code for the specified object.</returns>
        /// <param name="obj">The <paramref name="SubsetBounds" /> for which a hash code is to be returned.</param>
        public override int GetHashCode(SubsetBounds obj)
        {
            // no real (simple) unified hash code as each dimension can have another type
            return 0;
        }
    }
}

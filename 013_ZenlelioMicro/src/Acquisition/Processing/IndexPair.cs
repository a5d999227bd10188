/*
 * Key for a pair of distinct M indices that stores the smaller index first, so both orders of a
 * pair give the same key, hash and equality. The nested comparer compares the ordered fields, and
 * the stitching quality store uses it for its dictionary.
 */
using System;
using System.Collections.Generic;

namespace Zenlelio.Micro.Acquisition.Processing
{
    /// <summary>
    /// This is a helper class to index two entries from a <see cref="StitchingQualityStore"/>, e.g. in a dictionary.
    /// The values are ordered such that anything sorted using this class does not depend on the order of the items within the pair.<br/>
    /// As items in <see cref="StitchingQualityStore"/> are element of a comparison between two objects in the dataset,
    /// the order of the items seldomly matters, but it is of importance that the comparison pair is only stored once.<br/>
    /// This class avoids arbitrary order by bringing the item ids into a consistent order.
    /// </summary>
    public struct IndexPair
    {
        /// <summary>
        /// Invariant after construction: index1st is less than index2nd.
        /// </summary>
        private readonly int index1st, index2nd;

        /// <summary>
        /// Constructor <see cref="IndexPair"/>
        /// </summary>
        /// <param name="firstMIndex">first index, order does not matter relative to <paramref name="secondMIndex"/></param>
        /// <param name="secondMIndex">second index, order does not matter relative to <paramref name="firstMIndex"/></param>
        /// <exception cref="ArgumentException">Thrown if both index values are the same.</exception>
        public IndexPair(int firstMIndex, int secondMIndex)
        {
            // This ordering makes the pair independent of argument order, e.g. (7,3) and (3,7)
            // both become (3,7). Equal indices never form a pair and throw ArgumentException.
            if (firstMIndex < secondMIndex)
            {
                this.index1st = firstMIndex;
                this.index2nd = secondMIndex;
            }
            else if (firstMIndex > secondMIndex)
            {
                this.index1st = secondMIndex;
                this.index2nd = firstMIndex;
            }
            else throw new ArgumentException("Indices must be different.");
        }

        /// <summary>
        /// Gets the smaller of the index values, the first one.
        /// </summary>
        public int IndexFirst
        {
            get { return index1st; }
        }

        /// <summary>
        /// Gets the larger of the index values, the second one.
        /// </summary>
        public int IndexSecond
        {
            get { return index2nd; }
        }

        /// <summary>
        /// Computes a similar hashcode for index pairs that differ only in the order of the pair (as the <see cref="IndexPair"/> is ordered already from the beginning.)
        /// </summary>
        /// <returns>computed hash code</returns>
        public override int GetHashCode()
        {
            // XOR of the ordered fields, e.g. (3,5) gives 6. Different pairs can share a hash,
            // e.g. (1,2) and (0,3) both give 3, and equality then tells them apart.
            return index1st ^ index2nd;
        }

        /// <summary>
        /// Implements a custom comparer for the <see cref="IndexPair"/>.
        /// </summary>
        public class EqualityComparer : IEqualityComparer<IndexPair>
        {
            /// <summary>
            /// Checks if the two values given are the same.
            /// </summary>
            /// <param name="x">Left hand side</param>
            /// <param name="y">Right hand side</param>
            /// <returns><see langword="true"/> if both are the same, <see langword="false"/> otherwise.</returns>
            public bool Equals(IndexPair x, IndexPair y)
            {
                // Comparing the fields directly is enough, because both pairs were ordered when
                // they were built.
                return x.index1st == y.index1st && x.index2nd == y.index2nd;
            }

            /// <summary>
            /// Implementation of the return hash code callback.
            /// </summary>
            /// <param name="x">item whoms hash code to calculate.</param>
            /// <returns>computed hash code</returns>
            public int GetHashCode(IndexPair x)
            {
                // Uses the same XOR as IndexPair.GetHashCode, so both hashes agree.
                return x.index1st ^ x.index2nd;
            }
        }
    }
}

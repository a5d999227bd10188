/*
 * Compares SubsetBounds by the validity, start and size of a chosen set of dimensions and ignores
 * every other field, such as origin. Dimensions that are invalid in both bounds are skipped.
 * GetHashCode folds in exactly the same fields, so bounds that compare equal always hash alike and
 * can key dictionaries and sets.
 */
using CyriTix;

namespace Zenlelio.Micro.Processing.Components
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Make equal questions depending only on Start & Size regardless of Origin.
    /// </summary>
    public class BoundsStartAndSizeEqualityComparer : IEqualityComparer<SubsetBounds>
    {
        private readonly ImageDimension[] compareDimensions;

        /// <summary>
        /// Initializes a new instance of the <see cref="BoundsStartAndSizeEqualityComparer" /> class.
        /// </summary>
        public BoundsStartAndSizeEqualityComparer()
            : this(((ImageDimension[])Enum.GetValues(typeof(ImageDimension))))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BoundsStartAndSizeEqualityComparer" /> class.
        /// </summary>
        /// <param name="dimensions">The dimensions to compare when comparing bounds for equality.</param>
        public BoundsStartAndSizeEqualityComparer(params ImageDimension[] dimensions)
        {
            if (dimensions == null)
            {
                throw new ArgumentNullException(nameof(dimensions));
            }

            // The array is cloned so that later changes to the caller's array cannot alter
            // comparisons or hash codes.
            this.compareDimensions = (ImageDimension[])dimensions.Clone();
        }

        /// <inheritdoc/>
        public bool Equals(SubsetBounds x, SubsetBounds y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }
            // Exactly one null is unequal, because two nulls were already equal by reference.
            if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
            {
                return false;
            }
            // With no dimensions configured, any two non-null bounds compare equal.
            if (!this.compareDimensions.Any())
            {
                // A completely isolated ImageAccessor would cause this, because no Start or Size is valid
                return true;
            }

            foreach (var dimension in this.compareDimensions)
            {
                var isValid = x.GetValid(dimension);
                // Validity must agree first. For example, bounds valid in Stage and bounds invalid
                // in Stage are unequal whatever their starts and sizes.
                if (isValid != y.GetValid(dimension))
                {
                    return false;
                }
                if (!isValid)
                {
                    continue;
                }

                if (x.GetStart(dimension) != y.GetStart(dimension))
                {
                    return false;
                }
                if (x.GetSize(dimension) != y.GetSize(dimension))
                {
                    return false;
                }
            }
            return true;
        }

        /// <inheritdoc/>
        public int GetHashCode(SubsetBounds obj)
        {
            if (ReferenceEquals(null, obj))
            {
                // Null hashes to 0, consistent with two nulls comparing equal.
                return 0;
            }

            // Starts at 19 and folds each field in by multiplying by 397 and XOR-ing, wrapping on
            // overflow. An invalid dimension adds only its validity, matching Equals, which
            // ignores its start and size.
            int retVal = 19;
            unchecked
            {
                foreach (var dimension in this.compareDimensions)
                {
                    var isValid = obj.GetValid(dimension);
                    retVal = (retVal * 397) ^ isValid.GetHashCode();
                    if (isValid)
                    {
                        retVal = (retVal * 397) ^ obj.GetStart(dimension).GetHashCode();
                        retVal = (retVal * 397) ^ obj.GetSize(dimension).GetHashCode();
                    }
                }
            }
            return retVal;
        }
    }
}

/*
 * Decides whether two subset bounds start at the same place, looking only at a chosen set of image
 * dimensions. For each dimension both bounds must agree on whether it is valid, and where it is
 * valid their starts must match; sizes are never compared. GetHashCode mixes the same flags and
 * starts, so bounds that compare equal also hash alike.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriTix;

namespace Zenlelio.Micro.Processing.Components
{
    public class BoundsStartEqualityComparer : IEqualityComparer<SubsetBounds>
    {
        private readonly ImageDimension[] compareDimensions;

        /// <summary>
        /// With no arguments, every value of ImageDimension is compared.
        /// </summary>
        public BoundsStartEqualityComparer()
            : this((ImageDimension[])Enum.GetValues(typeof(ImageDimension)))
        {
        }

        public BoundsStartEqualityComparer(params ImageDimension[] dimensions)
        {
            if (dimensions == null)
            {
                throw new ArgumentNullException("dimensions");
            }

            // The array is copied so that later changes to the caller's array cannot change
            // comparisons or hashes.
            this.compareDimensions = (ImageDimension[]) dimensions.Clone();
        }

        public bool Equals(SubsetBounds x, SubsetBounds y)
        {
            if (x == y)
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }

            // An empty dimension list makes any two non-null bounds equal.
            if (!this.compareDimensions.Any())
            {
                return true;
            }

            foreach (ImageDimension dimension in compareDimensions)
            {
                var xValid = x.GetValid(dimension);
                if (xValid != y.GetValid(dimension))
                {
                    return false;
                }

                // Starts are compared only where both bounds are valid, so a start stored on an
                // invalid dimension never affects the result.
                if (xValid && x.GetStart(dimension) != y.GetStart(dimension))
                {
                    return false;
                }
            }

            return true;
        }

        public int GetHashCode(SubsetBounds obj)
        {
            if (obj == null)
            {
                return 0;
            }

            int result = 19;
            foreach (ImageDimension dimension in compareDimensions)
            {
                var valid = obj.GetValid(dimension);
                result = (result * 397) ^ valid.GetHashCode();

                if (valid)
                {
                    result = (result * 397) ^ obj.GetStart(dimension).GetHashCode();
                }
            }

            return result;
        }
    }
}

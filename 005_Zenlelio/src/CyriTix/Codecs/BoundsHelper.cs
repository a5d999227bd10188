using System;
using System.Collections.Generic;
using CyriTix;

namespace CyriTix.Codecs
{
    /// <summary>
    /// Contains helper functions for SubsetBounds
    /// </summary>
    internal static class BoundsHelper
    {
        /// <summary>
        /// Iterate over all images contnained in SubsetBounds executing action for each image.
        /// </summary>
        /// <param name="bounds">Bounds describing subset of all images.</param>
        /// <param name="action">Action to execute for each image.</param>
        public static void IterateAllImages(SubsetBounds bounds, Action<SubsetBounds> action)
        {
            // holds others dimension except for X and Y and multiplier for every dimension
            List<RangeAndValue> otherDims = new List<RangeAndValue>(4);

            // The product of the sizes of all dimensions other than X and Y; if there are none, it
            // stays 1 and the action runs once with the bounds as given.
            int imageCount = 1;
            // build otherDims
            foreach (ImageDimensionRange range in bounds)
            {
                if (range.Dimension != ImageDimension.X && range.Dimension != ImageDimension.Y)
                {
                    var rangeAndVal = new RangeAndValue()
                    {
                        Range = range,
                        CurVal = range.Start,
                        Multiplier = imageCount
                    };
                    // The multiplier is the product of the sizes before this dimension, so the
                    // first one counts fastest. For example, with Z size 3 and then T size 2, the
                    // multipliers are 1 and 3 and there are 6 images.
                    imageCount *= range.Size;
                    otherDims.Add(rangeAndVal);
                }
            }

            // restrict all other dimensions to a single plane
            SubsetBounds localBounds = bounds.Clone();
            foreach (var dim in otherDims)
            {
                // Each call gets one plane: a size of 1 in every dimension other than X and Y.
                localBounds.SetSize(dim.Range.Dimension, 1);
            }

            // actual iterate over images
            for (int imageIndex = 0; imageIndex < imageCount; ++imageIndex)
            {
                // compute the indices of the other dimensions from the image index
                int number = imageIndex;
                // Mixed-radix decomposition from the largest multiplier down. For example, with
                // multipliers 1 and 3, image 4 gives T = 4 / 3 = 1 with remainder 1, so Z = 1
                // (each plus its start).
                for (int j = otherDims.Count - 1; j >= 0; --j)
                {
                    otherDims[j].CurVal =
                        (number) / otherDims[j].Multiplier + otherDims[j].Range.Start;
                    number %= otherDims[j].Multiplier;
                }

                foreach (var dim in otherDims)
                {
                    localBounds.SetStart(dim.Range.Dimension, dim.CurVal);
                }

                // process with the passed action
                action(localBounds);
            }
        }

        /// <summary>
        /// Holds a dimension range together with its current value and its multiplier.
        /// </summary>
        private sealed class RangeAndValue
        {
            /// <summary>
            /// Gets or sets the dimension range.
            /// </summary>
            public ImageDimensionRange Range { get; set; }

            /// <summary>
            /// Gets or sets the current value in the dimension.
            /// </summary>
            public int CurVal { get; set; }

            /// <summary>
            /// Gets or sets the number of images covered by one step in the dimension.
            /// </summary>
            public int Multiplier { get; set; }
        }
    }
}

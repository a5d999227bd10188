/*
 * Maps the bounds of an input tile to the bounds of the matching output tile. A caller-supplied
 * core function performs the mapping, and the default is a plain clone. An optional offset stored
 * by SetGlobalOffset is added to every result so that output can be placed into a chosen output
 * subset. The tile overloads first copy the input bounds and overwrite them with the tile's ranges
 * before the core function runs. SetGlobalOffset has to be called before the tile transforms for
 * its offset to take effect.
 */
namespace Zenlelio.Micro.Processing.Components
{
    using System;
    using System.Collections.Generic;
    using System.Windows;

    using CyriTix;
    using CyriTix.Primitives;
    using Zenlelio.Micro.Reflection;

    /// <summary>
    /// Determines a transformation from input image bounds to output tile bounds.
    /// </summary>
    public sealed class BoundsTransform
    {
        /// <summary>
        /// The callback that actually transforms the data.
        /// </summary>
        [NotNull]
        private readonly Func<SubsetBounds, SubsetBounds> coreTransform;

        /// <summary>
        /// Dimension that is used as third processing dimension.
        /// It will be replaced by the third dimension of the input tile,
        /// before <see cref="CoreTransform"/> is applied.
        /// </summary>
        private readonly ThirdProcessingDimension thirdProcessingDimension;

        /// <summary>
        /// The deltaBounds.
        /// </summary>
        [CanBeNull]
        private SubsetBounds deltaBounds;

        /// <summary>
        /// Initializes a new instance of the <see cref="BoundsTransform"/> class.
        /// </summary>
        /// <param name="thirdProcessingDimension">
        /// Specifies the dimension that is used as third processing dimension.
        /// It will be replaced by the third dimension of the input tile,
        /// before <see cref="CoreTransform"/> is applied.
        /// </param>
        public BoundsTransform(ThirdProcessingDimension thirdProcessingDimension)
            : this(bounds => bounds.Clone(), thirdProcessingDimension)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BoundsTransform"/> class.
        /// </summary>
        /// <param name="coreTransform">
        /// The callback that actually transforms the data.
        /// </param>
        /// <param name="thirdProcessingDimension">
        /// Specifies the dimension that is used as third processing dimension.
        /// It will be replaced by the third dimension of the input tile,
        /// before <paramref name="coreTransform"/> is applied.
        /// </param>
        public BoundsTransform([NotNull] Func<SubsetBounds, SubsetBounds> coreTransform, ThirdProcessingDimension thirdProcessingDimension)
        {
            // The short constructor passes a cloning lambda, so this check only rejects an
            // explicit null.
            if (coreTransform == null)
            {
                throw new ArgumentNullException("coreTransform");
            }

            this.coreTransform = coreTransform;
            this.thirdProcessingDimension = thirdProcessingDimension;
        }

        /// <summary>
        /// Gets the callback that actually transforms the data.
        /// </summary>
        [NotNull]
        public Func<SubsetBounds, SubsetBounds> CoreTransform
        {
            get
            {
                return this.coreTransform;
            }
        }

        /// <summary>
        /// Gets the dimension that is used as third processing dimension.
        /// It will be replaced by the third dimension of the input tile
        /// before <see cref="CoreTransform"/> is applied.
        /// </summary>
        public ThirdProcessingDimension ThirdProcessingDimension
        {
            get
            {
                return this.thirdProcessingDimension;
            }
        }

        /// <summary>
        /// Transforms the input bounds using the specified input tile.
        /// </summary>
        /// <param name="inputBounds">
        /// The input bounds.
        /// </param>
        /// <param name="inputTile">
        /// The input tile.
        /// </param>
        /// <returns>
        /// The transformed bounds.
        /// </returns>
        public SubsetBounds Transform(SubsetBounds inputBounds, Int32Box inputTile)
        {
            if (inputBounds == null)
            {
                throw new ArgumentNullException("inputBounds");
            }

            // Working on a clone leaves the caller's bounds unchanged. Each range the tile
            // provides overwrites the start and size of that dimension, and dimensions the tile
            // does not cover keep the input's values.
            var clone = inputBounds.Clone();
            Merge(clone, inputTile.ToBounds(this.ThirdProcessingDimension));
            return this.Transform(clone);
        }

        /// <summary>
        /// Transforms the input bounds using the specified input tile.
        /// </summary>
        /// <param name="inputBounds">
        /// The input bounds.
        /// </param>
        /// <param name="inputTile">
        /// The input tile.
        /// </param>
        /// <returns>
        /// The transformed bounds.
        /// </returns>
        public SubsetBounds Transform(SubsetBounds inputBounds, Int32Rect inputTile)
        {
            if (inputBounds == null)
            {
                throw new ArgumentNullException("inputBounds");
            }

            // A rectangle has no third extent, so 2D tiles are rejected whenever a third
            // processing dimension is configured.
            if (this.ThirdProcessingDimension != ThirdProcessingDimension.None)
            {
                throw new InvalidOperationException("2D tiles are allowed only when the ThirdProcessingDimension is none.");
            }

            var clone = inputBounds.Clone();
            Merge(clone, new SubsetBounds(inputTile));
            return this.Transform(clone);
        }

        /// <summary>
        /// Transforms the input bounds.
        /// </summary>
        /// <param name="inputBounds">
        /// The input bounds.
        /// </param>
        /// <returns>
        /// The transformed bounds.
        /// </returns>
        [NotNull]
        public SubsetBounds Transform([NotNull] SubsetBounds inputBounds)
        {
            if (inputBounds == null)
            {
                throw new ArgumentNullException("inputBounds");
            }

            // The core function must return a non-null result; a null result throws, with the
            // offending input bounds in the message.
            var transformedBounds = this.CoreTransform(inputBounds);
            if (transformedBounds == null)
            {
                throw new InvalidOperationException(
                    "coreTransform has returned null for inputBounds " + inputBounds);
            }

            // deltaBounds stays null until SetGlobalOffset finds a start mismatch, so without that
            // call the core result is returned as it is. With it, the same delta is applied to
            // every transformed result.
            if (this.deltaBounds != null)
            {
                transformedBounds.Offset(this.deltaBounds);
            }

            return transformedBounds;
        }

        /// <summary>
        /// Sets the global offset so that the passed global bounds matches the first tile after transforming.
        /// </summary>
        /// <param name="globalInputBounds">
        /// The first global input bounds.
        /// </param>
        /// <param name="globalTransformedBounds">
        /// The first global transformed bounds.
        /// </param>
        public void SetGlobalOffset([NotNull] SubsetBounds globalInputBounds, [NotNull] SubsetBounds globalTransformedBounds)
        {
            if (globalInputBounds == null)
            {
                throw new ArgumentNullException("globalInputBounds");
            }

            if (globalTransformedBounds == null)
            {
                throw new ArgumentNullException("globalTransformedBounds");
            }

            SubsetBounds newDeltaBounds = null;

            // The global input bounds are run through the core function, and only the start
            // positions are compared with the requested global output bounds; sizes take no part.
            var firstTransformedBounds = this.CoreTransform(globalInputBounds);
            if (!firstTransformedBounds.Matches(globalTransformedBounds, SubsetComparisonMode.Start))
            {
                // newDeltaBounds is a copy of the passed globalTransformedBounds, so the
                // subtraction below leaves the caller's object as it was. Example: if the core
                // function places the first output at X 0 but the requested output starts at X 200,
                // the delta holds X 200. Every later Transform then shifts its result by 200 in X.
                newDeltaBounds = globalTransformedBounds.Clone();

                // The following adjustment is needed to support specifying an output subset. If no
                // subset is specified, globalInputBounds and globalTransformedBounds should have an
                // item with the same index since they will be created by the same transform.
                newDeltaBounds.OffsetNegative(firstTransformedBounds);
            }

            // The assignment is unconditional, so a later call whose starts already match clears
            // any earlier delta.
            this.deltaBounds = newDeltaBounds;
        }

        /// <summary>
        /// Merges another bounds struct with the specified one.
        /// </summary>
        /// <param name="bounds">
        /// The bounds to merge into.
        /// </param>
        /// <param name="other">
        /// The other bounds.
        /// </param>
        private static void Merge(SubsetBounds bounds, IEnumerable<ImageDimensionRange> other)
        {
            // Each range from other overwrites both the start and the size of its dimension in
            // bounds; dimensions absent from other are left as they were.
            foreach (var item in other)
            {
                bounds.SetStart(item.Dimension, item.Start);
                bounds.SetSize(item.Dimension, item.Size);
            }
        }
    }
}

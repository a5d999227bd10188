/*
 * Wraps another pixel component combiner so that it works on images that carry a border. Combine
 * checks that every input is non-null and shares the first image's border. It then calls
 * InflateSize with that border on each input in parallel, lets the wrapped combiner do the work,
 * and calls DeflateSize on the inputs and on the result. The inputs are deflated in a finally
 * block, so this also happens when the wrapped combiner throws. Support queries, equality, hashing
 * and the text form all pass through to the wrapped combiner.
 */
using System;
using System.Linq;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing.Components
{
    /// <summary>
    /// Combines pixel component images retrieved from a camera.
    /// </summary>
    public sealed class BorderAwarePixelComponentCombiner : IPixelComponentCombiner
    {
        #region Fields

        /// <summary>
        /// The combiner that does the actual combining. It is set once in the constructor, which
        /// rejects null, so it is never null.
        /// </summary>
        [NotNull]
        private readonly IPixelComponentCombiner coreCombiner;

        #endregion

        #region Constructor

        /// <summary>
        ///     Initializes a new instance of <see cref="BorderAwarePixelComponentCombiner"/>
        /// </summary>
        /// <exception cref="ArgumentNullException">
        ///     <paramref name="coreCombiner"/> is <see langword="null"/>.
        /// </exception>
        public BorderAwarePixelComponentCombiner(IPixelComponentCombiner coreCombiner)
        {
            if (coreCombiner == null)
                throw new ArgumentNullException(nameof(coreCombiner));
            this.coreCombiner = coreCombiner;
        }

        #endregion

        #region Properties

        [NotNull]
        public IPixelComponentCombiner CoreCombiner
        {
            get { return this.coreCombiner; }
        }

        #endregion

        #region IPixelComponentCombiner methods

        /// <summary>
        ///     Combines different <see cref="Image2d"/> as if they were image components.
        /// </summary>
        /// <param name="images">Bucket of images; the order in the array must reflect the number of channels in the source images.</param>
        /// <param name="targetPixelType">Pixel type of the returned <see cref="Image2d"/>.</param>
        /// <returns>An <see cref="Image2d"/> that combines all the <paramref name="images"/> in the array.</returns>
        ///  <exception cref="InvalidOperationException">
        ///     The selected combination of <paramref name="images"/> and <paramref name="targetPixelType"/> is not supported.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        ///     <paramref name="images"/> is <see langword="null"/>.
        /// </exception>
        /// <exception cref="ArgumentException">
        ///     Some images in <paramref name="images"/> are <see langword="null"/>.
        /// </exception>
        public Image2d Combine(Image2d[] images, PixelType targetPixelType)
        {
            if (images == null)
                throw new ArgumentNullException("images");
            // An empty array has no border to share, so it goes straight to the wrapped combiner,
            // which decides how to treat it.
            if (!images.Any())
                return this.coreCombiner.Combine(images, targetPixelType);
            // Takes the border of the first non-null image. The loop below throws on any null, so
            // in effect this is the first image's border. Example: borders 2, 2, 2 give 2, while
            // borders 2, 3 pass the first image and throw InvalidOperationException at the second.
            var commonBorder = images.WhereNotNull().Select(img => img.Border).FirstOrDefault();
            foreach (var image in images)
            {
                if (image == null)
                    throw new ArgumentException("Images must all be non-null.", "images");
                if (image.Border != commonBorder)
                    throw new InvalidOperationException("All images must have the same border.");
            }
            // The same parallel query drives both the InflateSize pass and the DeflateSize pass,
            // so the order in which images are handled is not fixed. Each call touches only its
            // own image.
            var imagesAsParallelQuery = images.AsParallel();
            imagesAsParallelQuery.ForEach(image => image.InflateSize(commonBorder));
            Image2d innerResult;
            try
            {
                innerResult = this.coreCombiner.Combine(images, targetPixelType);
            }
            finally
            {
                // Runs even when the wrapped combiner throws, so each input always gets the
                // DeflateSize call that pairs with its InflateSize above.
                imagesAsParallelQuery.ForEach(image => image.DeflateSize(commonBorder));
            }
            // A null result is returned unchanged; any other result gets the same DeflateSize as
            // the inputs.
            if (innerResult != null)
                innerResult.DeflateSize(commonBorder);
            return innerResult;
        }

        /// <summary>
        /// Gets a value indicating whether the current <see cref="IPixelComponentCombiner" /> supports the combination of the specified
        /// <see cref="PixelType" />s into the desired <see cref="PixelType" />.
        /// </summary>
        /// <param name="pixelTypes"> An array of <see cref="PixelType" />s that will constitute the input for the combination process.</param>
        /// <param name="targetPixelType">The <see cref="PixelType" /> that will constitute the result of the combination process.</param>
        /// <returns>
        /// A value indicating whether the current <see cref="IPixelComponentCombiner" /> supports the combination of the specified
        /// <see cref="PixelType" />s into the desired <see cref="PixelType" />.
        /// </returns>
        public bool SupportsConversion(PixelType[] pixelTypes, PixelType targetPixelType)
        {
            return this.coreCombiner.SupportsConversion(pixelTypes, targetPixelType);
        }
        
        #endregion

        #region IEquatable<BorderAwarePixelComponentCombiner> Members

        /// <exclude />
        public bool Equals(BorderAwarePixelComponentCombiner other)
        {
            if (ReferenceEquals(null, other))
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // Two wrappers are equal when their wrapped combiners are equal by object.Equals.
            return object.Equals(other.coreCombiner, this.coreCombiner);
        }

        #endregion

        #region Object overrides

        /// <exclude />
        public override bool Equals(object obj)
        {
            var other = obj as BorderAwarePixelComponentCombiner;
            if (other == null)
                return false;
            return ReferenceEquals(this, other) || this.Equals(other);
        }

        /// <exclude />
        // This is useless on its own, but since we've overridden Equals, the compiler will produce a warning unless we do so...
        public override int GetHashCode()
        {
            // Depends only on the wrapped combiner, so wrappers that Equals treats as equal get
            // equal hash codes, provided the wrapped combiner's own hash agrees with its Equals.
            return this.coreCombiner.GetHashCode()*17;
        }

        /// <exclude />
        public override string ToString()
        {
            return "Border-aware " + this.coreCombiner;
        }

        #endregion
    }
}

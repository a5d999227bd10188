/*
 * Wraps another splitting strategy so that it only sees the image's unscaled sub blocks. Split
 * builds a new accessor from the blocks whose IsScaled flag is false and gives it the original
 * bounds. When the source container is an ImageDocument, the container reference is carried over
 * as well. That accessor is handed to the core strategy, and its result is returned as it is.
 */
namespace Zenlelio.Micro.Processing.Components
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using CyriTix;

    /// <summary>
    /// Provides an implementation of <see cref="ISplittingStrategy" /> that
    /// removes scaled blocks before applying a core strategy.
    /// </summary>
    internal class NoScaledBlocksSplittingStrategy : ISplittingStrategy
    {
        /// <summary>
        /// The core strategy.
        /// </summary>
        private readonly ISplittingStrategy coreStrategy;

        /// <summary>
        /// Initializes a new instance of the <see cref="NoScaledBlocksSplittingStrategy"/> class.
        /// </summary>
        /// <param name="coreStrategy">
        /// The splitting strategy that provides the sub block collection.
        /// </param>
        public NoScaledBlocksSplittingStrategy(ISplittingStrategy coreStrategy)
        {
            this.coreStrategy = coreStrategy;
            if (coreStrategy == null)
            {
                throw new ArgumentNullException("coreStrategy");
            }
        }

        /// <summary>
        /// Gets the core strategy.
        /// </summary>
        public ISplittingStrategy CoreStrategy
        {
            get
            {
                return this.coreStrategy;
            }
        }

        /// <summary>
        /// Splits the specified image.
        /// </summary>
        /// <param name="image">
        /// The image.
        /// </param>
        /// <returns>
        /// The splitted sub images.
        /// </returns>
        public IEnumerable<ImageAccessor> Split(ImageAccessor image)
        {
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }

            // Filtering happens before splitting, so the core strategy never receives scaled
            // blocks.
            return this.coreStrategy.Split(WithoutScaledBlocks(image));
        }

        /// <summary>
        /// Converts the specified image accessor into an image accessor with no scaled blocks.
        /// </summary>
        /// <param name="image">
        /// The image.
        /// </param>
        /// <returns>
        /// The image accessor.
        /// </returns>
        private static ImageAccessor WithoutScaledBlocks(ImageAccessor image)
        {
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }

            // The new accessor takes the original image bounds rather than bounds derived from the
            // remaining blocks. Removing scaled blocks therefore does not shrink the extent the
            // core strategy sees.
            var resultAccessor = image.GetSubBlocks().Where(b => !b.IsScaled).ToImageAccessor(image.GetBounds());

            ////Image Document ContainerReference should be preserved for some special cases with ImageAccessors (e. g. three color preview)
            var imageDocument = image.Container as ImageDocument;
            // Only an ImageDocument container is carried over. An accessor whose container is of
            // any other type, or null, yields a result without a container reference.
            if (imageDocument != null)
            {
                resultAccessor.SetContainerImageReference(imageDocument);
            }

            return resultAccessor;
        }
    }
}

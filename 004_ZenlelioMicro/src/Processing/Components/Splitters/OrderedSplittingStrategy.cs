/*
 * Wraps another splitting strategy and returns its pieces sorted by their start along the
 * dimensions the source image contains, in the order those dimensions are returned.
 */
namespace Zenlelio.Micro.Processing.Components.Splitters
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using CyriTix;

    internal sealed class OrderedSplittingStrategy : ISplittingStrategy
    {
        private readonly ISplittingStrategy coreStrategy;

        public OrderedSplittingStrategy(ISplittingStrategy coreStrategy)
        {
            this.coreStrategy = coreStrategy;
        }

        public ISplittingStrategy CoreStrategy
        {
            get { return this.coreStrategy; }
        }

        public IEnumerable<ImageAccessor> Split(ImageAccessor image)
        {
            // Materialised into an array so that it can be sorted in place.
            var images = this.CoreStrategy.Split(image).ToArray();

            var containedDimensions = image.GetBounds().GetContainedDimensions(false, true);
            // GetImageComparer throws when given no dimensions, so in that case the core
            // strategy's order is kept.
            if (containedDimensions.Any())
            {
                // Array.Sort is not stable, so pieces that compare equal may change their relative
                // order.
                Array.Sort(images, BoundsComparer.GetImageComparer(containedDimensions));
            }

            return images;
        }
    }
}

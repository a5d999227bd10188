/*
 * Splits an image by handing every dimension the image contains, except the configured cluster
 * dimensions, to a SliceSplittingStrategy.
 */
namespace Zenlelio.Micro.Processing.Components.Splitters
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    using CyriTix;

    internal class ClusterSplittingStrategy : ISplittingStrategy
    {
        private readonly ReadOnlyCollection<ImageDimension> clusterDimensions;

        public ClusterSplittingStrategy(IEnumerable<ImageDimension> clusterDimensions)
        {
            // Copies the sequence so that later changes to it do not affect this strategy. A null
            // argument makes ToArray throw.
            this.clusterDimensions = new ReadOnlyCollection<ImageDimension>(clusterDimensions.ToArray());
        }

        public ClusterSplittingStrategy(params ImageDimension[] clusterDimensions)
        {
            this.clusterDimensions = new ReadOnlyCollection<ImageDimension>(clusterDimensions.ToArray());
        }

        public ReadOnlyCollection<ImageDimension> ClusterDimensions
        {
            get { return this.clusterDimensions; }
        }

        public IEnumerable<ImageAccessor> Split(ImageAccessor image)
        {
            var containedDimensions = image.GetBounds().GetContainedDimensions(onlyIndependentDimensionts: true);
            // Except also drops repeated dimensions. If every contained dimension is a cluster
            // dimension, an empty set is passed on.
            var spliitDimensions = containedDimensions.Except(this.clusterDimensions);
            return new SliceSplittingStrategy(spliitDimensions).Split(image);
        }
    }
}

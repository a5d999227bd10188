namespace CyriTix
{
    /// <summary>
    /// The bounds an accessor really holds pixels in: where the union of its sub blocks differs from
    /// the accessor's bounds, the dimensions that the sub blocks contain take the sub blocks' extent
    /// (as Image2d.SetImage checks it).
    /// </summary>
    public static partial class ImageExtensions
    {
        /// <summary>
        /// Gets the accessor's bounds corrected to the extent of its sub blocks; the flags are handed
        /// to GetContainedDimensions (X/Y and M included or not).
        /// </summary>
        public static SubsetBounds GetCorrectBounds(this ImageAccessor imageAccessor, bool includeXY, bool includeM = false)
        {
            SubsetBounds resultingActiveBounds = imageAccessor.Bounds.Clone();
            ImageSubBlockCollection allSubBlocks = imageAccessor.GetSubBlocks(imageAccessor.Bounds, 1, 1e-05);
            SubsetBounds resultingAllSubBlockBounds = allSubBlocks.GetBounds();
            if (!resultingAllSubBlockBounds.Matches(imageAccessor.Bounds))
            {
                foreach (ImageDimension dimension in resultingAllSubBlockBounds.GetContainedDimensions(includeXY, includeM))
                {
                    resultingActiveBounds.SetStart(dimension, resultingAllSubBlockBounds.GetStart(dimension));
                    resultingActiveBounds.SetSize(dimension, resultingAllSubBlockBounds.GetSize(dimension));
                }
            }

            return resultingActiveBounds;
        }

        /// <summary>
        /// Sets the accessor's bounds to <see cref="GetCorrectBounds"/>.
        /// </summary>
        public static void CorrectBounds(this ImageAccessor imageAccessor, bool includeXY, bool includeM)
        {
            imageAccessor.Bounds = imageAccessor.GetCorrectBounds(includeXY, includeM);
        }

        /// <summary>
        /// Corrects the bounds of every accessor of the array.
        /// </summary>
        public static void CorrectBounds(this ImageAccessor[] imageAccessors, bool includeXY, bool includeM)
        {
            foreach (ImageAccessor imageAccessor in imageAccessors)
            {
                imageAccessor?.CorrectBounds(includeXY, includeM);
            }
        }
    }
}

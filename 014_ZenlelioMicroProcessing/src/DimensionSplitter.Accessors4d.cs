/*
 * The regrouping that DimensionSplitter and ApoTomeProcessing call (absent): each collection of
 * subset accessors (planes or blocks of one input) becomes a collection of accessors that each
 * hold X, Y, the used third dimension and the register dimension whole, one accessor for every
 * combination of the remaining dimensions (channel, time, ...).
 */
using System.Collections.Generic;
using CyriTix;

namespace Zenlelio.Micro.Processing
{
    public abstract partial class DimensionSplitter
    {
        public static ImageAccessorCollection[] CreateImageAccessors4d(ImageAccessorCollection[] collections, ImageDimension usedImageDimension, ImageDimension registerDimension, ImageSubsetSplitMode splitMode = ImageSubsetSplitMode.MatchingSubset, bool includeM = false)
        {
            if (collections == null)
            {
                return null;
            }

            var keep = new List<ImageDimension>();
            if (usedImageDimension != ImageDimension.None)
            {
                keep.Add(usedImageDimension);
            }

            if (registerDimension != ImageDimension.None && !keep.Contains(registerDimension))
            {
                keep.Add(registerDimension);
            }

            var result = new ImageAccessorCollection[collections.Length];
            for (int index = 0; index < collections.Length; index++)
            {
                ImageAccessorCollection collection = collections[index];
                if (collection == null || collection.Count == 0)
                {
                    result[index] = collection;
                    continue;
                }

                // The subsets of one input cover the region the function works on; their union,
                // on the same container, is split again keeping the listed dimensions whole.
                SubsetBounds bounds = collection[0].Bounds.Clone();
                for (int i = 1; i < collection.Count; i++)
                {
                    bounds.Union(collection[i].Bounds, !includeM);
                }

                ImageAccessor whole = collection.Count == 1 ? collection[0] : collection[0].Container == null ? null : new ImageAccessor(bounds);
                if (whole == null)
                {
                    result[index] = collection;
                    continue;
                }

                if (collection.Count > 1)
                {
                    whole.SetContainerImageReference(collection[0].Container);
                }

                result[index] = whole.Split(keep.ToArray());
            }

            return result;
        }
    }
}

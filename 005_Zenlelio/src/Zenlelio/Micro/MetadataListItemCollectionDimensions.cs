using System.Linq;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro
{
    /// <summary>
    /// The dimension list of the multi-dimensional functions (FFT, wavelets).
    /// </summary>
    public static class MetadataListItemCollectionDimensions
    {
        private static readonly ProcessingDimensions[] WithThirdDimension = { ProcessingDimensions.XZ, ProcessingDimensions.YZ, ProcessingDimensions.XYZ };

        /// <summary>
        /// Offers the choices with the third dimension (XZ, YZ, XYZ) only while one is set, and
        /// returns the dimension to keep: the given one when it is still offered, else the first
        /// offered one.
        /// </summary>
        public static ProcessingDimensions ManageDimensionListItems(this MetadataListItemCollection items, ProcessingDimensions dimension, ThirdProcessingDimension dimension3rd)
        {
            bool hasThird = dimension3rd != ThirdProcessingDimension.None;
            foreach (ProcessingDimensions choice in WithThirdDimension)
            {
                MetadataListItem item = items.FirstOrDefault(i => i.Value is ProcessingDimensions && (ProcessingDimensions)i.Value == choice);
                if (hasThird && item == null)
                {
                    string name = choice == ProcessingDimensions.XZ ? "XZ" : choice == ProcessingDimensions.YZ ? "YZ" : "XYZ";
                    items.Add(new MetadataListItem(choice, "@ProcessingDimension_" + name + "|" + name));
                }
                else if (!hasThird && item != null)
                {
                    items.Remove(item);
                }
            }

            if (items.Count == 0 || items.Any(i => i.Value is ProcessingDimensions && (ProcessingDimensions)i.Value == dimension))
            {
                return dimension;
            }

            return (ProcessingDimensions)items[0].Value;
        }
    }
}

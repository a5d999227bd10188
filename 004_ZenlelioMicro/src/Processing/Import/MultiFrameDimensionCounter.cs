/*
 * Steps through every combination of dimension indices like an odometer, with one counter per
 * dimension and the first dimension in the list changing fastest. Importers read the current
 * indices for an image, then call Increment before the next image.
 */
namespace Zenlelio.Micro.Processing.Import
{
    using System.Collections.Generic;

    using CyriTix;

    internal class MultiFrameDimensionCounter
    {
        private readonly List<ImageDimensionCounter> counterList;

        private List<AutomaticImageDimension> Dimensions { get; set; }

        internal MultiFrameDimensionCounter(List<AutomaticImageDimension> dimensions)
        {
            this.Dimensions = dimensions;
            this.counterList = new List<ImageDimensionCounter>();
            foreach (AutomaticImageDimension dim in dimensions)
            {
                ImageDimensionCounter counter = new ImageDimensionCounter(dim.Dimension.GetValueOrDefault());
                this.counterList.Add(counter);
            }
        }

        internal void Increment()
        {
            foreach (ImageDimensionCounter counter in this.counterList)
            {
                AutomaticImageDimension dim = this.Dimensions.Find(delegate(AutomaticImageDimension d)
                    {
                        ImageDimension? dimension = d.Dimension;
                        ImageDimension val = counter.Dimension;
                        return dimension.GetValueOrDefault() == val && dimension != null;
                    });

                // Each counter takes the values 0 through EndIndex - StartIndex, then wraps to 0
                // and carries into the next dimension. With StartIndex 0 and EndIndex 1 on the
                // first of two dimensions, the pairs run (0,0), (1,0), (0,1), (1,1).
                if (dim.StartIndex + counter.Counter < dim.EndIndex)
                {
                    counter.Counter++;
                    break;
                }
                else
                {
                    counter.Counter = 0;    
                }
            }
        }

        internal int GetDimensionIndex(ImageDimension dimension)
        {
            return this.counterList.Find(img => img.Dimension == dimension).Counter;
        }
    }
}

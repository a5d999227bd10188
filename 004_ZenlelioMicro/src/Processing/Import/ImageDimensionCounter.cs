/*
 * Holds one dimension and its running index, which starts at 0 and is stepped and reset by
 * MultiFrameDimensionCounter.
 */
namespace Zenlelio.Micro.Processing.Import
{
    using CyriTix;

    internal class ImageDimensionCounter
    {
        internal ImageDimension Dimension { get; set; }

        internal int Counter { get; set; }

        internal ImageDimensionCounter(ImageDimension dimension)
        {
            this.Dimension = dimension;
            this.Counter = 0;
        }
    }
}

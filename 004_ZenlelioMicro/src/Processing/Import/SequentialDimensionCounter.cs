/*
 * Derives an image's dimension indices from its file name. After the extension and prefix are
 * removed, it reads the digits that follow each dimension's character and stores them relative to
 * that dimension's StartIndex. It remembers the last number seen for each dimension and resets
 * SequenceIndex when a number jumps ahead.
 */
namespace Zenlelio.Micro.Processing.Import
{
    using System.Collections.Generic;

    internal class SequentialDimensionCounter
    {
        private readonly IDictionary<AutomaticImageDimension, int> dict;

        private readonly string prefix;

        internal IList<AutomaticImageDimension> Dimensions { get; set; }

        internal int SequenceIndex { get; set; }

        internal SequentialDimensionCounter(IList<AutomaticImageDimension> dimensions, string prefix)
        {
            this.Dimensions = dimensions;
            this.dict = new Dictionary<AutomaticImageDimension, int>();
            this.prefix = prefix;
            foreach (AutomaticImageDimension dim in dimensions)
            {
                this.dict.Add(dim, dim.StartIndex);
            }
        }

        internal void DetermineDimensions(ImageFileInfo info)
        {
            // Replace removes every occurrence of the extension, and below of the prefix, not only
            // one at the end or start.
            string name = info.File.Name.Replace(info.File.Extension, string.Empty);
            if (!string.IsNullOrEmpty(this.prefix))
            {
                name = name.Replace(this.prefix, string.Empty);
            }

            foreach (AutomaticImageDimension dim in this.Dimensions)
            {
                if (name.StartsWith(dim.DimensionChar))
                {
                    name = name.Remove(0, dim.DimensionChar.Length);
                }

                string number = string.Empty;
                foreach (char c in name)
                {
                    if (!char.IsDigit(c) || c.Equals("0"))
                    {
                        break;
                    }

                    number += c;
                }

                name = name.Remove(0, number.Length);

                int value;
                if (int.TryParse(number, out value))
                {
                    // With StartIndex 1 the stored value begins at 1. Reading 3 gives 3 - 1 = 2 >
                    // 1, so SequenceIndex returns to 0, and 3 is remembered for the next file.
                    if (value - dim.StartIndex > this.dict[dim])
                    {
                        this.SequenceIndex = 0;
                    }

                    this.dict[dim] = value;
                    info.AddDimensionIndex(dim.Dimension.GetValueOrDefault(), value - dim.StartIndex);
                }
            }
        }
    }
}

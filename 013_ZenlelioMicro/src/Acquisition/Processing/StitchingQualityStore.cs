/*
 * Holds stitching quality results keyed by unordered M-index pairs in a concurrent dictionary, so
 * parallel compositing tasks can add results, and writes them out as CSV.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Zenlelio.Micro.Acquisition.Processing
{
    /// <summary>
    /// This class is used save evaluation results of stitching quality. The result can be written to a file stream using <see cref="WriteToStreamAsCsv"/>.
    /// </summary>
    public class StitchingQualityStore
    {
        private ConcurrentDictionary<IndexPair, StitchingQualityMeasureDataItem> results;

        /// <summary>
        /// Accesses the results.
        /// </summary>
        protected ConcurrentDictionary<IndexPair, StitchingQualityMeasureDataItem> Results
        {
            get { return results; }
        }

        /// <summary>
        /// Constructor <see cref="StitchingQualityStore"/>
        /// </summary>
        public StitchingQualityStore()
        {
            // The custom comparer compares keys on their ordered index values, so (3,7) and (7,3)
            // hit the same entry.
            results = new ConcurrentDictionary<IndexPair, StitchingQualityMeasureDataItem>(new IndexPair.EqualityComparer());
        }

        /// <summary>
        /// writes the result of information collected about stitching quality as CSV to the provided <paramref name="writer"/>.
        /// </summary>
        /// <param name="writer">writer to which to write.</param>
        public void WriteToStreamAsCsv(TextWriter writer)
        {
            writer.WriteLine("M-index tile A, M-index tile B, pixel count of overlap, normalized L2-measure of difference");
            // Rows follow the dictionary's enumeration order and are not sorted by index; each row
            // puts the smaller index first.
            foreach (var item in Results)
            {
                writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}, {3}", item.Key.IndexFirst, item.Key.IndexSecond, item.Value.PixelCount, item.Value.NormDiffRelativeL2));
            }
        }
    }
}

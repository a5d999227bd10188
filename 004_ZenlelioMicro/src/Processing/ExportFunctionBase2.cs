/*
 * Adds batch-context tracking, image-writer option lookup and naming helpers to export functions.
 * CoalesceSubSetDefinition fits a stored subset string to a document's bounds.
 * WrapMultiBlockDocumentIfNecessary narrows a multi-block document to one block position when
 * running in a batch. GetDefaultPrefix turns a document name into a prefix that is usable as a
 * file name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using CyriTix;

namespace Zenlelio.Micro.Processing
{
    public abstract class ExportFunctionBase2 : ExportFunctionBase
    {
       #region Constructors
        protected ExportFunctionBase2()
        {
        }
        #endregion 

        #region batch context handling

        private IBatchInfoBlock batchInfoBlock;

        /// <summary>
        /// Returns true if BatchContext has been specified.
        /// </summary>
        public bool IsOperatingInBatchContext
        {
            // Batch mode means only that BatchContextCore is non-null; setting it to null switches
            // batch mode off.
            get { return this.BatchContextCore != null; }
        }

        /// <summary>
        /// Gets or sets BatchContext core.
        /// </summary>
        public IBatchInfoBlock BatchContextCore
        {
            get { return this.batchInfoBlock; }
            set { this.batchInfoBlock = value; }
        }

        #endregion

        #region ImageWriter options handling

        public ExportImageWriterOptions GetOptionsForImageWriter(Guid imageEncoderClsid)
        {
            IExportImageWriter imageWriter = ExportImageWriterFactory.Instance.CreateImageWriter(imageEncoderClsid);
            // Null when the factory has no writer for the given encoder class id.
            return imageWriter != null ? imageWriter.GetOptions() : null;
        }
        #endregion

        #region general helpers

        protected static SubsetInfo CoalesceSubSetDefinition(ImageDocument imgDoc, string subSetString)
        {
            // A null document or a blank subset string means no subset, which is returned as null.
            if (imgDoc == null || string.IsNullOrWhiteSpace(subSetString))
                return null;

            // Create a subsetinfo without the limitation of the image documents' dimensions
            var test = new SubsetInfo(subSetString); // new SubsetInfo.Parse doesn't paruse it correctly, because no bounds are available

            // when all dims are empty in limited subset, we get a NullReferenceException
            // when reading from subset.Bounds.StartB (IM-T4948)
            var bounds = imgDoc.Bounds;

            //Choose the subset of image documents' dimensions contained in the export settings
            IList<SubsetInfo.DimensionSubset> dims = test.DimensionSubsets;
            var dimsFinal = new List<SubsetInfo.DimensionSubset>();
            bool isEmpty = true;
            foreach (var dim in dims)
            {
                // Dimensions the document does not have are dropped.
                if (bounds.Contains(dim.Dimension))
                {
                    var tempDimSet = new SubsetInfo.DimensionSubset();
                    // Restriction works in one-based indices: with start 0 and size 10, the
                    // allowed range is 1 to 10, so stored indices 5 to 20 become 5 to 10.
                    int restrictStart = bounds.GetStart(dim.Dimension) + 1;
                    int restrictEnd = restrictStart + bounds.GetSize(dim.Dimension) - 1;
                    tempDimSet.IndexSubset = dim.IndexSubset.Restrict(restrictStart, restrictEnd);
                    tempDimSet.Dimension = dim.Dimension;
                    // A dimension whose indices all fall outside the document is dropped. If every
                    // dimension is dropped, the method returns null rather than an empty subset.
                    if (!tempDimSet.IndexSubset.IsEmpty)
                    {
                        dimsFinal.Add(tempDimSet);
                        isEmpty = false;
                    }
                }
            }
            //return the subset if it has index subsets and null otherwise
            SubsetInfo dif = null;
            if (!isEmpty)
                dif = new SubsetInfo(dimsFinal);

            return dif;
        }

        protected ImageDocument WrapMultiBlockDocumentIfNecessary(ImageDocument imgDocument)
        {
            // The document is wrapped only in a batch, with valid B bounds spanning more than one
            // block; otherwise it is returned unchanged. The filter given to the wrapper accepts
            // items whose StartB equals the document's StartB, so StartB 2 with SizeB 3 keeps only
            // index 2.
            if (this.IsOperatingInBatchContext && imgDocument.Bounds.ValidB && imgDocument.Bounds.SizeB > 1)
            {
                // wrap the document
                return new ImageDocumentWrapper(imgDocument, b => b.Bounds.StartB == imgDocument.Bounds.StartB);
            }
            return imgDocument;
        }

        protected string GetDefaultPrefix(ImageDocument imageDocument)
        {
            if (imageDocument == null)
            {
                return string.Empty;
            }
            string prefix = imageDocument.Name;
            // Both separator kinds are checked, so C:\data\cells.v2.tif and data/cells.v2.tif both
            // reduce to cells.v2.tif before the extension is removed.
            int directorySeparatorIndex = Math.Max(prefix.LastIndexOf(Path.DirectorySeparatorChar), prefix.LastIndexOf(Path.AltDirectorySeparatorChar));
            if (directorySeparatorIndex >= 0)
            {
                prefix = prefix.Substring(directorySeparatorIndex + 1);
            }

            int dotIndex = prefix.LastIndexOf('.');
            // As in GetPrefixFromNaming, a leading dot on its own does not count as an extension.
            if (dotIndex > 0)
            {
                prefix = prefix.Substring(0, dotIndex);
            }
            return NormalizePrefix(prefix);
        }

        private static string NormalizePrefix(string str)
        {
            // Returns the original string when every character is allowed, and builds a copy only
            // once a disallowed character is found; for example, a?b becomes a_b.
            foreach (var c in str)
            {
                if (!IsAllowedCharForPrefix(c))
                {
                    var sb = new StringBuilder(str.Length);
                    foreach (var ch in str)
                    {
                        sb.Append(IsAllowedCharForPrefix(ch) ? ch : '_');
                    }
                    return sb.ToString();
                }
            }
            return str;
        }

        private static bool IsAllowedCharForPrefix(char c)
        {
            // A character is allowed when it is not in Path.GetInvalidFileNameChars, so path
            // separators would also be replaced.
            if (Path.GetInvalidFileNameChars().Any(invalidFilenameChar => invalidFilenameChar == c))
            {
                return false;
            }
            return true;
        }

        #endregion
    }
}

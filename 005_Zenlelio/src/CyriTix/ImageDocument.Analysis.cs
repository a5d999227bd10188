using System;
using System.Linq;

namespace CyriTix
{
    /// <summary>
    /// The image document's keyed attachments (analysis results stored by prefix and subset bounds)
    /// and the cache state of the analysis result read from them (Analyzer2dPersister).
    /// </summary>
    public partial class ImageDocument
    {
        /// <summary>
        /// Gets whether an image analysis setting is attached to the image.
        /// </summary>
        public bool HasImageAnalysisSetting => this.ImageAnalysisSetting != null;

        /// <summary>
        /// Gets or sets the analysis result last read from the attachments (an Analyzer2dResult).
        /// </summary>
        public object Analyzer2dResult { get; set; }

        /// <summary>
        /// Gets or sets the count of changes to the stored measurement data.
        /// </summary>
        public int ModificationCountMeasurementData { get; set; }

        /// <summary>
        /// Gets or sets <see cref="ModificationCountMeasurementData"/> as it was when
        /// <see cref="Analyzer2dResult"/> was read.
        /// </summary>
        public int ModificationCountMeasurementDataLast { get; set; } = -1;

        /// <summary>
        /// Gets or sets the analysis setting's modification count when <see cref="Analyzer2dResult"/>
        /// was read.
        /// </summary>
        public int ModificationCountImageAnalysisSettingLast { get; set; } = -1;

        /// <summary>
        /// Gets or sets the key of the subset bounds that <see cref="Analyzer2dResult"/> was read for.
        /// </summary>
        public string LastSubsetBoundKey { get; set; }

        /// <summary>
        /// Gets or sets whether the measurement data of the image is valid.
        /// </summary>
        public bool MeasurementDataValid { get; set; }

        /// <summary>
        /// Gets the attachments stored under the prefix: for the given bounds only, or under every
        /// bounds when bounds is null; only those the filter accepts when it is given.
        /// </summary>
        public BinaryDataCollection GetAttachments(string prefix, SubsetBounds bounds, Predicate<BinaryData> filter)
        {
            var result = new BinaryDataCollection();
            foreach (BinaryData attachment in this.Attachments.Where(a => a != null && IsAttachmentOf(a.Name, prefix, bounds)))
            {
                if (filter == null || filter(attachment))
                {
                    result.Add(attachment);
                }
            }

            return result;
        }

        /// <summary>
        /// Adds the attachment under the prefix and bounds.
        /// </summary>
        public void SetAttachment(string prefix, SubsetBounds bounds, BinaryData data)
        {
            data.Name = GetAttachmentName(prefix, bounds);
            this.Attachments.Add(data);
        }

        /// <summary>
        /// Removes the attachments that <see cref="GetAttachments"/> finds.
        /// </summary>
        public void ResetAttachments(string prefix, SubsetBounds bounds, Predicate<BinaryData> filter)
        {
            foreach (BinaryData attachment in this.GetAttachments(prefix, bounds, filter))
            {
                this.Attachments.Remove(attachment);
            }
        }

        private static string GetAttachmentName(string prefix, SubsetBounds bounds)
        {
            return bounds == null ? prefix : prefix + "@" + bounds.GetKey(true);
        }

        private static bool IsAttachmentOf(string name, string prefix, SubsetBounds bounds)
        {
            if (name == null)
            {
                return false;
            }

            if (bounds != null)
            {
                return name == GetAttachmentName(prefix, bounds);
            }

            return name == prefix || name.StartsWith(prefix + "@", StringComparison.Ordinal);
        }
    }
}

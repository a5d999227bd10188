/*
 * Gallery view model offered only for image documents with more than one channel, which
 * SupportsDocument checks. The constructor fixes the viewer subtype and the allowed interactions,
 * activation turns channel merging on, and each data change moves a Z-stack to its middle section.
 */
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Reflection;

namespace CyriTix.ViewModels
{
    [DataContextEntry("ImageSplitViewModel")]
    public class ImageSplitViewModel : ImageGalleryViewModel
    {
        public ImageSplitViewModel()
        {
            SetViewerSubType("Split");
            SetCapabilities(ViewCapabilities.InnerZoom
                            | ViewCapabilities.Pan
                            | ViewCapabilities.ChangeInterpolation
                            | ViewCapabilities.RangeIndicator
                            | ViewCapabilities.ShowGrayScaleChannel);
        }

        /// <summary>
        /// Returns false both for null and for non-image documents, because the as-cast yields null
        /// in either case.
        /// </summary>
        public static bool SupportsDocument(DocumentBase document)
        {
            var imageDoc = document as ImageDocument;
            if (imageDoc == null)
            {
                return false;
            }

            return imageDoc.Bounds.IsMultiChannel;
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            // Assigned after base.OnActivated, so any value the base sets during activation is
            // overwritten.
            DisplaySetting.MergeChannels = true;
        }

        protected override void OnDocDataChanged()
        {
            base.OnDocDataChanged();
            var imageDoc = Data as ImageDocument;
            if (imageDoc == null)
            {
                return;
            }

            if (imageDoc.Bounds.IsZStack)
            {
                var bounds = imageDoc.Bounds;
                // The middle is offset from StartZ, not from zero: StartZ 10 and SizeZ 7 give 10 +
                // 3 = 13. Integer division rounds down, so SizeZ 8 (sections 10 to 17) gives 14,
                // the upper of the two middle planes.
                int middleSection = bounds.StartZ + ((bounds.SizeZ)/2);
                ViewAspect.SetCurrentIndex
                    (ImageDimension.Z, middleSection);
            }
        }
    }
}

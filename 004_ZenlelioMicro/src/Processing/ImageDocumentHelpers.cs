/*
 * Builds a new ImageDocument that takes over the sub-blocks of an image source and gets its
 * metadata from an explicit store, a container document, or both. The accessor overload collects
 * every sub-block inside the accessor's bounds. It then forwards them, with the accessor's own
 * metadata and container, to the three-argument overload, which does all the construction. The
 * two-argument overload is the same call without a metadata store.
 */
using System.Linq;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing
{
    // The class ImageDocumentHelpers creates new ImageDocument objects from other image sources
    // such as ImageAccessor or ImageSubBlocks.
    public static class ImageDocumentHelpers
    {
        // Return a new ImageDocument with the given parameters copying all image data.
        public static ImageDocument CreateDocument(ImageAccessor imageAccessor, ImageDocument container)
        {
            // Returns null for a missing accessor, and also when the bounds' total size is zero,
            // so no document is built for empty bounds.
            if (imageAccessor == null || imageAccessor.Bounds.GetTotalSize() == 0)
            {
                return null;
            }

            ImageSubBlockCollection finalOutputSubBlocks = imageAccessor.GetSubBlocks(imageAccessor.Bounds);

            // A container attached to the accessor takes precedence over the passed one; if that
            // container is not an ImageDocument, the cast yields null and no container metadata is
            // applied.
            return CreateDocument(finalOutputSubBlocks, imageAccessor.Container != null ? imageAccessor.Container as ImageDocument : container, imageAccessor.Metadata);
        }

        // Return a new ImageDocument with the given parameters copying all image data.
        public static ImageDocument CreateDocument(ImageSubBlockCollection subBlocks, ImageDocument container)
        {
            return CreateDocument(subBlocks, container, null);
        }

        // Return a new ImageDocument with the given parameters copying all image data.
        public static ImageDocument CreateDocument(ImageSubBlockCollection subBlocks, ImageDocument container, ImageMetadataStore metadata)
        {
            if (subBlocks == null)
            {
                return null;
            }

            var imageDocument = new ImageDocument();

            try
            {
                imageDocument.SubBlocks.Add(subBlocks);

                if (metadata != null)
                {
                    // Both this metadata clone and the container's clone below go through
                    // SetMetadata, so when both are present the container's metadata, set second,
                    // is what the document ends with.
                    imageDocument.SetMetadata(metadata.Clone());
                }

                // If an image container is present clone the metadata from it.
                if (container != null)
                {
                    imageDocument.SetMetadata(container.Metadata.Clone());
                }

                imageDocument.RecalculateBounds();
            }
            catch
            {
                // Disposes the partly built document before rethrowing, so a failure in adding
                // blocks, setting metadata or recalculating bounds leaves no live document behind.
                imageDocument.Dispose();
                throw;
            }

            return imageDocument;
        }
    }
}

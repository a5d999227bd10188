using Zenlelio.Micro.Metadata;

namespace CyriTix
{
    /// <summary>
    /// Common interface of images.
    /// </summary>
    public interface IImage
    {
        /// <summary>
        /// Gets the bounds of the image.
        /// </summary>
        SubsetBounds Bounds { get; }

        /// <summary>
        /// Gets the pixel type of the image.
        /// </summary>
        PixelType PixelType { get; }

        /// <summary>
        /// Creates an accessor for the given bounds.
        /// </summary>
        /// <param name="bounds">The bounds to access.</param>
        /// <returns>The accessor.</returns>
        ImageAccessor CreateAccessor(SubsetBounds bounds);
    }

    /// <summary>
    /// Image holding metadata, attachments and sub blocks.
    /// </summary>
    public interface IImageContainer : IImage
    {
        /// <summary>
        /// Container parts: metadata store, attachments and sub-blocks.
        /// </summary>
        ImageMetadataStore Metadata { get; }

        BinaryDataCollection Attachments { get; }

        ImageSubBlockCollection SubBlocks { get; }
    }
}

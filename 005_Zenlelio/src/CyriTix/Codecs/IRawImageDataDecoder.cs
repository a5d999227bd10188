using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.Diagnostics;

namespace CyriTix.Codecs
{
    /// <summary>
    /// Common interface for decoding sub-block image data.
    /// </summary>
    public interface IRawImageDataDecoder
    {
        /// <summary>
        /// Creates a default set of decoder parameters.
        /// </summary>
        /// <returns></returns>
        IDecoderParameters CreateDecoderParameters();
        /// <summary>
        /// Attachments that the decoder needs are read by name through readAttachment.
        /// </summary>
        void DecodeData(ImageSubBlock subBlock, IReadAttachment readAttachment, ZisRawCompression compression);
    }

    /// <summary>
    /// Provides reading access to attachments by name.
    /// </summary>
    public interface IReadAttachment
    {
        /// <summary>
        /// Returns the attachment with the given name as binary data.
        /// </summary>
        BinaryData ReadAttachment(string attachmentName);
    }
}

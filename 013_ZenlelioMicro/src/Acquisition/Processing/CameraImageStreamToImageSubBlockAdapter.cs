/*
 * Converts between camera output and the image sub blocks used in processing. Wrap backs a new sub
 * block with a memory unit that holds the camera image stream and sizes the block from the decoded
 * image. It fills the block's metadata with the acquisition time, caller metadata, valid bit depth
 * and, for raw streams, the decoder settings. TryUnwrap reads that memory unit back out, so only
 * sub blocks built by Wrap yield their stream.
 */
using Zenlelio.Micro.Cameras.Primitives;
using Zenlelio.Micro.Diagnostics;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Acquisition.Processing {
    /// <summary>
    /// Get from a <see cref="ImageSubBlock"/> the underlying <see cref="CameraImageStream"/>.
    /// Or create a <see cref="ImageSubBlock"/> from a <see cref="CameraImageStream"/>.
    /// </summary>
    public static class CameraImageStreamToImageSubBlockAdapter {
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(CameraImageStreamToImageSubBlockAdapter));

        /// <summary>
        /// Wraps a <see cref="CameraImageStream"/> into a <see cref="ImageSubBlock"/>.
        /// </summary>
        /// <param name="cameraImageStream">Encapsulates the image data and meta information about it.</param>
        /// <param name="logicalBounds">Width and height of the sub block.</param>
        /// <param name="metadata">Additional meta information about the sub block.</param>
        /// <returns>A sub block object.</returns>
        public static ImageSubBlock Wrap(CameraImageStream cameraImageStream, SubsetBounds logicalBounds, ImageSubBlockMetadata metadata) {
            // The physical size always comes from the decoded image. The logical size falls back
            // to the same width and height when the caller gives none.
            var physicalBounds = new SubsetBounds(cameraImageStream.DecodedImageSize.Width, cameraImageStream.DecodedImageSize.Height);

            if (logicalBounds == null) {
                logicalBounds = new SubsetBounds(cameraImageStream.DecodedImageSize.Width, cameraImageStream.DecodedImageSize.Height);
            }

            // The sub block's data is reached through this memory unit, which keeps a reference to
            // the stream. TryUnwrap looks for this exact type.
            var memoryUnit = new CameraImageStreamBasedMemoryUnit(cameraImageStream);
            var binaryData = new BinaryData(memoryUnit);

            var imageSubBlock = new ImageSubBlock(cameraImageStream.DecodedPixelType, logicalBounds, physicalBounds);
            imageSubBlock.SetData(binaryData);

            // When the stream has no acquisition time, the current UTC time is used and a warning
            // is logged, so every sub block leaves with a time set.
            if (cameraImageStream.AcquisitionTime != null && cameraImageStream.AcquisitionTime != null) {
                imageSubBlock.Metadata.AcquisitionTime = (System.DateTime)cameraImageStream.AcquisitionTime;
            } else {
                log.WarnFormat("CameraImageStreamToImageSubBlockAdapter.InitializeImageSubBlock(): No AcquisitionTime available ... using DateTime.UtcNow ...");
                imageSubBlock.Metadata.AcquisitionTime = System.DateTime.UtcNow;
            }
            // Caller metadata is merged after the time has been set; a null argument adds nothing.
            if (metadata != null) {
                imageSubBlock.Metadata.Merge(metadata);
            }
            // Assigned after the merge, so the valid bit depth always comes from the stream.
            imageSubBlock.Metadata.DataSchema.ValidBitsPerPixel = (int)cameraImageStream.ValidBits;

            // For raw streams, the decoder parameters are stored as XML in the data schema. The
            // decoder context is attached when present, and the decoder id text becomes the actual
            // compression method.
            if (cameraImageStream.IsRaw) {
                imageSubBlock.Metadata.DataSchema.RawDecoderParameters = new XStorage("DecoderParameters");
                cameraImageStream.DecoderParameters.SaveToXml(imageSubBlock.Metadata.DataSchema.RawDecoderParameters);

                if (cameraImageStream.DecoderContext != null) {
                    imageSubBlock.Attachment = cameraImageStream.DecoderContext;
                }
                imageSubBlock.ActualCompressionMethod = cameraImageStream.DecoderId.ToString();
            }
            return imageSubBlock;
        }

        /// <summary>
        /// Wraps a <see cref="CameraImageStream"/>.
        /// </summary>
        /// <param name="cameraImageStream">Encapsulates the image data and meta information about it.</param>
        /// <returns>A sub block object.</returns>
        public static ImageSubBlock Wrap(CameraImageStream cameraImageStream) {
            // Passes no logical bounds and no extra metadata, so the sub block takes the decoded
            // image size.
            return Wrap(cameraImageStream, null, null);
        }

        /// <summary>
        /// Tries to get the underlying <see cref="CameraImageStream"/> out of an <see cref="ImageSubBlock"/>.
        /// </summary>
        /// <param name="imageSubBlock">An image sub block.</param>
        /// <returns>A camera image stream.</returns>
        public static CameraImageStream TryUnwrap(ImageSubBlock imageSubBlock) {
            // Returns null when the data is backed by any other memory type. A null sub block or
            // null data throws here instead.
            BinaryData binaryData = imageSubBlock.Data;
            var memoryUnit = binaryData.Memory as CameraImageStreamBasedMemoryUnit;

            if (memoryUnit != null) {
                return memoryUnit.CameraImageStream;
            }
            return null;
        }
    }
}

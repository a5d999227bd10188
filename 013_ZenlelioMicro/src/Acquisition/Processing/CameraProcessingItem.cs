/*
 * Wraps a camera image stream as a processing item by storing it in the inherited DataBlock
 * through an adapter, together with bounds and metadata. Both constructors go through the same
 * Wrap call. The Image property reads the stream back with TryUnwrap. Setting Image wraps the new
 * stream again, so the current bounds and metadata carry over to the new data block. Reading Image
 * throws when the DataBlock holds no camera stream.
 */
using System;
using System.Diagnostics;
using Zenlelio.Micro.Cameras.Primitives;
using CyriTix;
namespace Zenlelio.Micro.Acquisition.Processing
{
    /// <summary>
    /// Data representation class to pass image data through the processing pipeline (deprecated)
    /// </summary>
    /// <remarks>
    /// The class CameraProcessingItem is designed for passing around captured (CameraImageStream) 
    /// instances as IProcessingItems in the image processing pipeline.
    /// </remarks>
    /// <see cref="Zenlelio.Micro.Cameras.Primitives.CameraImageStream"/>
    /// <see cref="Zenlelio.Micro.Acquisition.Processing.CameraProcessingItem.Image"/>
    [DebuggerDisplay("{Bounds} /{ItemTags}/")]
    public class CameraProcessingItem : ProcessingItem, ICameraProcessingItem
    {
        /// <summary>
        /// Initializes a new instance of the CameraProcessingItem class 
        /// using only a <see cref="T:Zenlelio.Micro.Cameras.Primitives.CameraImageStream"/> instance
        /// </summary>
        /// <param name="cameraImageStream">Image data to set as Image.</param>
        /// <see cref="Zenlelio.Micro.Cameras.Primitives.CameraImageStream"/>
        /// <see cref="Zenlelio.Micro.Acquisition.Processing.CameraProcessingItem.Image"/>
        public CameraProcessingItem(CameraImageStream cameraImageStream)
            : this(cameraImageStream, null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the CameraProcessingItem class
        /// using a <see cref="T:Zenlelio.Micro.Cameras.Primitives.CameraImageStream"/> instance, <see cref="Microscope.Imaging.SubsetBounds"/> and a <see cref="Microscope.Imaging.ImageSubBlockMetadata"/> instance.
        /// </summary>
        /// <param name="cameraImageStream">Image data to set as <see cref="Zenlelio.Micro.Acquisition.Processing.CameraProcessingItem.Image"/>.</param>
        /// <param name="bounds">Bounds of the Image to set as <see cref="Zenlelio.Micro.Acquisition.Processing.CameraProcessingItem.Bounds"/>.</param>
        /// <param name="metadata">Item metadata to set as <see cref="Zenlelio.Micro.Acquisition.Processing.CameraProcessingItem.Metadata"/>.</param>
        /// <see cref="Zenlelio.Micro.Cameras.Primitives.CameraImageStream"/>
        /// <see cref="Zenlelio.Micro.Acquisition.Processing.CameraProcessingItem.Image"/>
        public CameraProcessingItem(CameraImageStream cameraImageStream, SubsetBounds bounds, ImageSubBlockMetadata metadata)
        {
            // With the one-argument constructor, bounds and metadata are null and are passed to
            // the adapter as they are; the item's DataBlock is the adapter's wrapper, not the
            // stream itself.
            DataBlock = CameraImageStreamToImageSubBlockAdapter.Wrap(cameraImageStream, bounds, metadata);
        }

        /// <summary>
        /// Gets or sets the image data.
        /// </summary>
        /// <returns>The image data.</returns>
        /// <see cref="Zenlelio.Micro.Cameras.Primitives.CameraImageStream"/>
        public CameraImageStream Image
        {
            get
            {
                // TryUnwrap gives null rather than throwing when the DataBlock is not a wrapped
                // camera stream, so the null check below is what turns that case into an error.
                var cameraImageStream = CameraImageStreamToImageSubBlockAdapter.TryUnwrap(DataBlock);
                if (cameraImageStream == null)
                {
                    // Callers that hold an ICameraProcessingItem whose DataBlock was replaced by
                    // another block type get this exception on read instead of a null image.
                    throw new System.InvalidOperationException("ProcessingItems implements ICameraProcessingItem but holds no CameraImageStream.");
                }
                return cameraImageStream;
            }
            set
            {
                // The item's current Bounds and Metadata are handed to Wrap along with the new
                // stream, so replacing the image keeps them on the new data block.
                DataBlock = CameraImageStreamToImageSubBlockAdapter.Wrap(value, Bounds, Metadata);
            }
        }
    }
}

/*
 * A processing item whose image data can be kept resident with LockResident and dropped again with
 * UnlockResident to save memory, and which can be registered with a pager.
 */
namespace Zenlelio.Micro.Acquisition.Processing
{
    /// <summary>
    /// Proxy image item that can help to control memory and disk using Dispose.
    /// 
    /// I.e. if needed it holds the image data a to be resident and can be locked,
    /// or if not so images should be returned to the pager by releasing etc.
    /// 
    /// Usage should be that these images are managed as stitching tiles. These tiles are held by
    /// the corresponding tiles and these tiles are disposed as long as no other image data is held.
    /// </summary>
    public interface IProcessingItemEx : IProcessingItem
    {
        /// <summary>
        /// activates the resident image data mode
        /// </summary>
        void LockResident();

        /// <summary>
        /// reduce the memory footprint of an image by disposing the held image data.
        /// </summary>
        void UnlockResident();
        /// <summary>
        /// The pager passed here receives the item, which is where image data goes back to when it
        /// is released, as the summary describes.
        /// </summary>
        void AddToPager(ProcessingItemPagerCameraImageStreamBase pager);
    }
}

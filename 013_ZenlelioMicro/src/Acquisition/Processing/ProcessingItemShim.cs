/*
 * Wraps a camera processing item so that its image can be paged out to disk and paged back in on
 * demand. AddToPager queues the image for writing, and when the pager reports the file id through
 * SavingDone, the in-memory image is released unless a caller holds it resident. LockResident and
 * UnlockResident keep a reference count: the first lock after a release reloads the image from the
 * pager, or builds a blank placeholder of the same size and pixel type, and the last unlock
 * disposes it again. One lock object guards the image, the count and the file id.
 * TakeOutProcessingItem ends paging and hands back the inner item.
 */
namespace Zenlelio.Micro.Acquisition.Processing
{
    using System;
    using System.Threading;

    using Zenlelio.Micro.Cameras.Primitives;
    using CyriTix;
    using CyriTix.Primitives;

    /// <summary>
    /// Implements IProcessingItemEx in order to use memory management for camera images based on R&A pager.
    /// </summary>
    public class ProcessingItemShim : IProcessingItemEx
    {
        public ProcessingItemShim( IProcessingItem processingItem )
        {
            // Only camera processing items are accepted, because paging needs to set and clear
            // their Image; any other item type throws.
            if( !( processingItem is ICameraProcessingItem ) )
            {
                throw new NotImplementedException( "ProcessingItemShim can currently only deal with ICameraProcessingItem" );
            }
            this.processingItem = processingItem as ICameraProcessingItem;
        }

        ~ProcessingItemShim()
        {
            // The finalizer deletes the paged file only if saving has finished; a uniqueId of 0
            // means no file id has been received yet.
            if( pager != null && uniqueId != 0 )
            {
                pager.RemoveFile( uniqueId );
            }
        }

        #region IProcessingItem implementation

        /// <summary>
        /// Returns the CameraImageStream that is encapsulated inside this item
        /// </summary>
        public CameraImageStream Image
        {
            get { return processingItem.Image; }
        }
        
        /// <summary>
        /// Called to indicate that an item is required to run through the graph.
        /// </summary>
        public void LockResident()
        {
            Monitor.Enter( locker );
            {
                // The image is reloaded only when it was released; nested locks on an image that
                // is already in memory just raise the count.
                if( processingItem.Image == null )
                {
                    // If the pager returns null, a new image sized from Bounds with the last
                    // remembered pixel type is used instead, so consumers get an image of the
                    // right shape but not the saved pixels.
                    processingItem.Image = pager.Load( uniqueId ) ?? ConstructPlaceholder();
                }
                // The count is raised while the lock is held, so an UnlockResident re-check
                // running at the same time sees it.
                Interlocked.Increment( ref lockResidentCount );
            }
            Monitor.Exit( locker );
        }

        /// <summary>
        /// Called to indicate that this item does not need to flow through the graph at the moment - it could be moved to disk.
        /// </summary>
        public void UnlockResident()
        {
            // The decrement is done without the lock, so only the call that brings the count to
            // zero enters the lock.
            int residentCount = Interlocked.Decrement( ref lockResidentCount );

            if( residentCount == 0 )
            {
                Monitor.Enter( locker );
                {
                    // The count is checked again under the lock because another thread may have
                    // locked the image after the decrement. For example, the count drops from 1 to
                    // 0, another thread locks it back to 1, and this check sees 1 and keeps the
                    // image. uniqueId must be nonzero so the image is only dropped once a saved
                    // copy exists.
                    if( lockResidentCount == 0 && uniqueId != 0 && processingItem != null && processingItem.Image != null )
                    {
                        // The pixel type is remembered so that a placeholder built later has the
                        // same format.
                        pixelType = processingItem.Image.PixelType;
                        processingItem.Image.Dispose();
                        processingItem.Image = null;
                    }
                }
                Monitor.Exit( locker );
            }
        }

        /// <summary>
        /// Called to remove the inner IProcessingItem. After calling this, the object is dead.
        /// </summary>
        public IProcessingItem TakeOutProcessingItem()
        {
            // The image is made resident first, so the returned item carries its pixels.
            LockResident();
            IProcessingItem returnVal = processingItem;
            processingItem = null;

            if( uniqueId != 0 && pager != null )
            {
                // The paged file is deleted because the item is no longer managed by this wrapper.
                pager.RemoveFile( uniqueId );
            }

            return returnVal;
        }

        public void AddToPager( ProcessingItemPagerCameraImageStreamBase pager )
        {
            // Add the image of this element to the pager file
            pager.AddToQueue( processingItem.Image, SavingDone, CancellationToken.None );

            // Remember which pager
            this.pager = pager;
        }

        #endregion // IProcessingItem implementation

        #region IProcessingItemEx implementation

        /// <summary>
        /// Gets or sets the associated image block of this processing item.
        /// </summary>
        /// <returns>The associated image block.</returns>
        public ImageSubBlock DataBlock
        {
            get { return processingItem.DataBlock; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Gets the dimensions of ImageBlock associated with this item.
        /// </summary>
        /// <returns>Returns the associated bounds.</returns>
        public SubsetBounds Bounds
        {
            get { return processingItem.Bounds; }
        }

        /// <summary>
        /// Gets the metadata of ImageBlock associated with this item.
        /// </summary>
        /// <returns>Returns the associated metadata.</returns>
        public ImageSubBlockMetadata Metadata
        {
            get { return processingItem.Metadata; }
        }

        /// <summary>
        /// Gets or sets the associated tags of this processing item.
        /// ItemTags may be used to provide additional information along a processing graph. Consult AttachmentTags enumeration for a list of predefined tags.
        /// </summary>
        /// <returns>The associated image block.</returns>
        public ProcessingItemTags ItemTags
        {
            get
            {
                return processingItem.ItemTags;
            }

            set
            {
                processingItem.ItemTags = value;
            }
        }

        #endregion IProcessingItemEx implementation

        public void Lock()
        {
            processingItem.Lock();
        }

        public void Unlock()
        {
            processingItem.Unlock();
        }

        /// <summary>
        /// The pager calls this with the file id once the image is written, or with 0 if the
        /// write failed. The image is released here only if it was written and no caller holds it
        /// resident; otherwise the last UnlockResident releases it, now that uniqueId is set.
        /// </summary>
        private void SavingDone( int id )
        {
            Monitor.Enter( locker );
            {
                if( lockResidentCount == 0 && id != 0 )
                {
                    pixelType = processingItem.Image.PixelType;
                    processingItem.Image.Dispose();
                    processingItem.Image = null;
                }

                // The id is recorded even when the image stays in memory, which enables the
                // release in UnlockResident and the file cleanup.
                uniqueId = id;
            }
            Monitor.Exit( locker );
        }

        private CameraImageStream ConstructPlaceholder()
        {
            // The placeholder size comes from the item's Bounds, not from a saved header.
            int width = Bounds.SizeX;
            int height = Bounds.SizeY;
            return new CameraImageStream( new Image2d( width, height, pixelType ), PixelHelper.GetBitsPerPixel( pixelType ) );
        }

        readonly private object locker = new object();
        /// <summary>
        /// Number of outstanding LockResident calls; the image may be released only when it is
        /// zero.
        /// </summary>
        private int lockResidentCount = 0;
        private ProcessingItemPagerCameraImageStreamBase pager = null;
        private int uniqueId = 0;
        private ICameraProcessingItem processingItem = null;
        /// <summary>
        /// Gray8 is used only if a placeholder is built before any release has recorded the real
        /// pixel type.
        /// </summary>
        private PixelType pixelType = PixelType.Gray8;
    }
}

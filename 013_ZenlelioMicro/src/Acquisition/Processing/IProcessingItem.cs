/*
 * One piece of image data that flows through a processing graph: the image sub-block, its bounds
 * and metadata, and tags that filters add on the way (tile location, pyramid level, dispatch and
 * collection bounds). Lock and Unlock guard the image data while a filter works on it.
 */
using CyriTix;

namespace Zenlelio.Micro.Acquisition.Processing
{
    public interface IProcessingItem
    {
        ImageSubBlock DataBlock { get; set; }

        SubsetBounds Bounds { get; }

        ImageSubBlockMetadata Metadata { get; }

        ProcessingItemTags ItemTags { get; set; }

        void Lock();

        void Unlock();
    }
}

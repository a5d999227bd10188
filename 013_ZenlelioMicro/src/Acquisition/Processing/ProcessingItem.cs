/*
 * The plain processing item: an image sub-block with its tags. Bounds and metadata are those of
 * the sub-block; Lock and Unlock take the item's monitor.
 */
using System.Threading;
using CyriTix;

namespace Zenlelio.Micro.Acquisition.Processing
{
    public class ProcessingItem : IProcessingItem
    {
        private readonly object locker = new object();

        private ProcessingItemTags itemTags = new ProcessingItemTags();

        public ImageSubBlock DataBlock { get; set; }

        public SubsetBounds Bounds
        {
            get { return this.DataBlock != null ? this.DataBlock.Bounds : null; }
        }

        public ImageSubBlockMetadata Metadata
        {
            get { return this.DataBlock != null ? this.DataBlock.Metadata : null; }
        }

        public ProcessingItemTags ItemTags
        {
            get { return this.itemTags; }
            set { this.itemTags = value ?? new ProcessingItemTags(); }
        }

        public void Lock()
        {
            Monitor.Enter(this.locker);
        }

        public void Unlock()
        {
            Monitor.Exit(this.locker);
        }

        public override string ToString()
        {
            return string.Format("{0} /{1}/", this.Bounds, this.ItemTags);
        }
    }
}

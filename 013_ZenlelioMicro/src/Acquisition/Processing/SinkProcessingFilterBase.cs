/*
 * The end of a branch of a processing graph: every item that reaches it goes to SinkDataItem on
 * the caller's thread while the filter is started; items that come before Start or after Stop are
 * dropped.
 */
namespace Zenlelio.Micro.Acquisition.Processing
{
    public abstract class SinkProcessingFilterBase : ProcessingFilterBase, ISinkProcessingFilter
    {
        protected SinkProcessingFilterBase(string filterName)
            : base(filterName)
        {
        }

        public virtual int ProposedWaitTime
        {
            get { return this.IsOverLoaded ? 100 : 0; }
        }

        public void AddProcessingItem(IProcessingItem dataItem)
        {
            if (this.State != ProcessingFilterState.Started || dataItem == null)
            {
                return;
            }

            this.SinkDataItem(dataItem);
        }

        protected abstract void SinkDataItem(IProcessingItem dataItem);
    }
}

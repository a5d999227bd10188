/*
 * The end of a branch of a processing graph: every item that reaches it goes to SinkDataItem while
 * the filter is started; items that come before Start or after Stop are dropped. A sink built with a
 * task queue (e.g. the single file sink) sinks each item as a task of that queue; stopping waits for
 * the queued items, or cancels them when asked to.
 */
namespace Zenlelio.Micro.Acquisition.Processing
{
    public abstract class SinkProcessingFilterBase : ProcessingFilterBase, ISinkProcessingFilter
    {
        private readonly TaskQueueHelper<IProcessingItem> taskQueue;

        protected SinkProcessingFilterBase(string filterName)
            : base(filterName)
        {
        }

        protected SinkProcessingFilterBase(string filterName, TaskQueueHelper<IProcessingItem> taskQueue)
            : base(filterName)
        {
            this.taskQueue = taskQueue;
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

            if (this.taskQueue == null)
            {
                this.SinkDataItem(dataItem);
                return;
            }

            this.taskQueue.AddTask(dataItem, (item, token) =>
            {
                if (!token.IsCancellationRequested)
                {
                    this.SinkDataItem(item);
                }
            });
        }

        protected abstract void SinkDataItem(IProcessingItem dataItem);

        /// <summary>
        /// The items queued or being sunk (0 for a sink without a task queue).
        /// </summary>
        protected int DetermineNumberOfPendingTasks()
        {
            return this.taskQueue == null ? 0 : this.taskQueue.GetNumberOfPendingTasks();
        }

        protected override void StartCore()
        {
            base.StartCore();
            if (this.taskQueue != null)
            {
                this.taskQueue.Initialize();
            }
        }

        protected override void StopCore(bool cancelPending)
        {
            if (this.taskQueue != null)
            {
                if (cancelPending)
                {
                    this.taskQueue.CancelTasks();
                }

                this.taskQueue.WaitUntilAllTasksDone();
            }

            base.StopCore(cancelPending);
        }
    }
}

/*
 * A filter that works on each item and hands the result on. Items are queued and processed one
 * after the other by a task that Start starts; Process does the work of the derived filter and
 * calls DeliverDownStream. Stop lets the task finish the queued items, or with cancelPending
 * cancels them. The filter is overloaded while more than MaxQueuedItems wait.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Acquisition.Processing
{
    public abstract class TransformProcessingFilterBase : SourceProcessingFilterBase, ITransformProcessingFilter
    {
        private const int MaxQueuedItems = 8;

        private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(TransformProcessingFilterBase));

        private BlockingCollection<IProcessingItem> queue;

        private CancellationTokenSource cancellation;

        private Task worker;

        protected TransformProcessingFilterBase(string filterName)
            : base(filterName)
        {
        }

        public override bool IsOverLoaded
        {
            get
            {
                var q = this.queue;
                return q != null && q.Count > MaxQueuedItems;
            }
        }

        public int ProposedWaitTime
        {
            get { return this.IsOverLoaded ? 100 : 0; }
        }

        public void AddProcessingItem(IProcessingItem dataItem)
        {
            var q = this.queue;
            if (dataItem == null || q == null || q.IsAddingCompleted)
            {
                return;
            }

            try
            {
                q.Add(dataItem);
            }
            catch (InvalidOperationException)
            {
                // The filter was stopped meanwhile.
            }
        }

        protected abstract void Process(IProcessingItem item, CancellationToken token);

        /// <summary>
        /// The processing of an item the filter has nothing to do with: it passes it on unchanged.
        /// </summary>
        protected void Process2(IProcessingItem item, CancellationToken token)
        {
            this.DeliverDownStream(item);
        }

        protected override void PrepareStartCore()
        {
            base.PrepareStartCore();
            this.queue = new BlockingCollection<IProcessingItem>();
            this.cancellation = new CancellationTokenSource();
        }

        protected override void StartCore()
        {
            base.StartCore();
            var q = this.queue;
            var token = this.cancellation.Token;
            this.worker = Task.Factory.StartNew(() => this.Consume(q, token), TaskCreationOptions.LongRunning);
        }

        protected override void PrepareStopCore()
        {
            base.PrepareStopCore();
            if (this.queue != null)
            {
                this.queue.CompleteAdding();
            }
        }

        protected override void StopCore(bool cancelPending)
        {
            base.StopCore(cancelPending);
            if (this.queue != null && !this.queue.IsAddingCompleted)
            {
                this.queue.CompleteAdding();
            }

            if (cancelPending && this.cancellation != null)
            {
                this.cancellation.Cancel();
            }

            if (this.worker != null)
            {
                this.worker.Wait();
                this.worker = null;
            }

            this.queue = null;
            this.cancellation = null;
        }

        private void Consume(BlockingCollection<IProcessingItem> q, CancellationToken token)
        {
            try
            {
                foreach (var item in q.GetConsumingEnumerable(token))
                {
                    try
                    {
                        this.Process(item, token);
                    }
                    catch (OperationCanceledException)
                    {
                        return;
                    }
                    catch (Exception ex)
                    {
                        Log.ErrorFormat("{0}: processing an item failed: {1}", this, ex);
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
        }
    }
}

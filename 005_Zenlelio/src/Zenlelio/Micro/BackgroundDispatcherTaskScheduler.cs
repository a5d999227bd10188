/*
 * A single shared instance owns one background STA thread that takes tasks from a blocking queue
 * and runs them one at a time, in the order they were queued. A task runs inline only when the
 * caller is already on that thread, so every task of this scheduler runs there.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Zenlelio.Micro
{
    /// <summary>
    /// Runs tasks one after the other on its own background STA thread, so that objects which
    /// need such a thread (dispatcher objects) can be created there.
    /// </summary>
    public sealed class BackgroundDispatcherTaskScheduler : TaskScheduler
    {
        private static readonly BackgroundDispatcherTaskScheduler DefaultScheduler = new BackgroundDispatcherTaskScheduler();

        private readonly BlockingCollection<Task> tasks = new BlockingCollection<Task>();
        private readonly Thread thread;

        private BackgroundDispatcherTaskScheduler()
        {
            this.thread = new Thread(this.Run);
            // A background thread does not keep the process alive at exit; the STA apartment must
            // be set before Start.
            this.thread.IsBackground = true;
            this.thread.Name = "BackgroundDispatcher";
            this.thread.SetApartmentState(ApartmentState.STA);
            this.thread.Start();
        }

        public static BackgroundDispatcherTaskScheduler Default
        {
            get { return DefaultScheduler; }
        }

        public override int MaximumConcurrencyLevel
        {
            get { return 1; }
        }

        protected override void QueueTask(Task task)
        {
            this.tasks.Add(task);
        }

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            // Callers on any other thread get false, so the task stays queued and still runs on
            // the STA thread.
            return Thread.CurrentThread == this.thread && this.TryExecuteTask(task);
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            return this.tasks.ToArray();
        }

        private void Run()
        {
            // Blocks while the queue is empty.
            foreach (var task in this.tasks.GetConsumingEnumerable())
            {
                this.TryExecuteTask(task);
            }
        }
    }
}

/*
 * A task scheduler that runs its tasks on thread pool threads, never more of them at the same time
 * than its maximum concurrency level. Queued tasks wait in order until a running worker takes them;
 * the processing filters size it from the number of processor cores.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Zenlelio.Micro.Acquisition.Processing
{
    public class LimitedConcurrencyLevelTaskScheduler : TaskScheduler
    {
        private readonly LinkedList<Task> queuedTasks = new LinkedList<Task>();
        private readonly int maximumConcurrencyLevel;
        private int runningWorkers;
        private int executingTasks;

        public LimitedConcurrencyLevelTaskScheduler(int maximumConcurrencyLevel)
        {
            if (maximumConcurrencyLevel < 1)
            {
                throw new ArgumentOutOfRangeException("maximumConcurrencyLevel");
            }

            this.maximumConcurrencyLevel = maximumConcurrencyLevel;
        }

        /// <summary>
        /// A scheduler that runs at most the processor count times the factor tasks at once (at
        /// least one).
        /// </summary>
        public static LimitedConcurrencyLevelTaskScheduler CreateWithParallelismAsCpuCount(double factor)
        {
            int level = (int)Math.Round(Environment.ProcessorCount * factor);
            return new LimitedConcurrencyLevelTaskScheduler(Math.Max(1, level));
        }

        public sealed override int MaximumConcurrencyLevel
        {
            get { return this.maximumConcurrencyLevel; }
        }

        /// <summary>
        /// The number of tasks that run on a worker now.
        /// </summary>
        public int NumberOfTasksExecutingOnThreads
        {
            get { return Volatile.Read(ref this.executingTasks); }
        }

        /// <summary>
        /// The number of tasks that wait for a worker.
        /// </summary>
        public int NumberOfTasksQueuedAtThreads
        {
            get
            {
                lock (this.queuedTasks)
                {
                    return this.queuedTasks.Count;
                }
            }
        }

        protected override void QueueTask(Task task)
        {
            lock (this.queuedTasks)
            {
                this.queuedTasks.AddLast(task);
                if (this.runningWorkers < this.maximumConcurrencyLevel)
                {
                    this.runningWorkers++;
                    ThreadPool.UnsafeQueueUserWorkItem(_ => this.RunWorker(), null);
                }
            }
        }

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            // Inline runs only on one of this scheduler's workers, so the limit holds.
            if (!currentThreadIsWorker)
            {
                return false;
            }

            if (taskWasPreviouslyQueued && !this.TryDequeue(task))
            {
                return false;
            }

            return this.TryExecuteTask(task);
        }

        protected override bool TryDequeue(Task task)
        {
            lock (this.queuedTasks)
            {
                return this.queuedTasks.Remove(task);
            }
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            lock (this.queuedTasks)
            {
                return new List<Task>(this.queuedTasks);
            }
        }

        [ThreadStatic]
        private static bool currentThreadIsWorker;

        private void RunWorker()
        {
            currentThreadIsWorker = true;
            try
            {
                while (true)
                {
                    Task task;
                    lock (this.queuedTasks)
                    {
                        if (this.queuedTasks.Count == 0)
                        {
                            this.runningWorkers--;
                            return;
                        }

                        task = this.queuedTasks.First.Value;
                        this.queuedTasks.RemoveFirst();
                    }

                    Interlocked.Increment(ref this.executingTasks);
                    try
                    {
                        this.TryExecuteTask(task);
                    }
                    finally
                    {
                        Interlocked.Decrement(ref this.executingTasks);
                    }
                }
            }
            finally
            {
                currentThreadIsWorker = false;
            }
        }
    }
}

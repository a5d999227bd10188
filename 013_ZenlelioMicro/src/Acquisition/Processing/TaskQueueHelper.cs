/*
 * Runs work items of one data type as tasks on a task scheduler (the default one when none is
 * given) and keeps track of them, so that a filter can wait for the tasks queued so far, for all
 * tasks, or for all tasks but the one it runs in, and can cancel them. Initialize starts a new run
 * with a fresh cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Zenlelio.Micro.Acquisition.Processing
{
    public class TaskQueueHelper<tTaskData>
    {
        private readonly object lockTasks = new object();
        private readonly List<Task> tasks = new List<Task>();
        private readonly TaskFactory taskFactory;
        private readonly TaskScheduler taskScheduler;
        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        public TaskQueueHelper()
            : this(null)
        {
        }

        public TaskQueueHelper(TaskScheduler taskScheduler)
        {
            this.taskScheduler = taskScheduler ?? TaskScheduler.Default;
            this.taskFactory = new TaskFactory(this.taskScheduler);
        }

        /// <summary>
        /// Starts a new run: the tasks of the former run are forgotten and a new token is issued.
        /// </summary>
        public void Initialize()
        {
            lock (this.lockTasks)
            {
                this.tasks.Clear();
                this.cancellationTokenSource = new CancellationTokenSource();
            }
        }

        /// <summary>
        /// Queues the task for the data; the task gets the run's cancellation token.
        /// </summary>
        public void AddTask(tTaskData data, Action<tTaskData, CancellationToken> task)
        {
            lock (this.lockTasks)
            {
                CancellationToken token = this.cancellationTokenSource.Token;
                this.tasks.RemoveAll(t => t.IsCompleted);
                this.tasks.Add(this.taskFactory.StartNew(() => task(data, token), CancellationToken.None, TaskCreationOptions.None, this.taskScheduler));
            }
        }

        /// <summary>
        /// Cancels the run: queued tasks see their token cancelled.
        /// </summary>
        public void CancelTasks()
        {
            lock (this.lockTasks)
            {
                this.cancellationTokenSource.Cancel();
            }
        }

        /// <summary>
        /// The number of tasks that are queued or running.
        /// </summary>
        public int GetNumberOfPendingTasks()
        {
            lock (this.lockTasks)
            {
                return this.tasks.Count(t => !t.IsCompleted);
            }
        }

        /// <summary>
        /// How many tasks the scheduler runs at the same time.
        /// </summary>
        public int GetMaxNumberOfConcurrentTasksAllowedByTaskScheduler()
        {
            return this.taskScheduler.MaximumConcurrencyLevel;
        }

        /// <summary>
        /// Waits for the tasks that are queued now (not for those added while waiting).
        /// </summary>
        public void WaitUntilCurrentTasksDone()
        {
            WaitFor(this.Snapshot(null));
        }

        /// <summary>
        /// Waits until no task is queued or running, also those that tasks add while it waits.
        /// </summary>
        public void WaitUntilAllTasksDone()
        {
            Task[] pending;
            while ((pending = this.Snapshot(null)).Length > 0)
            {
                WaitFor(pending);
            }
        }

        /// <summary>
        /// Called from a queued task: waits for all other tasks. False when the run was cancelled.
        /// </summary>
        public bool WaitUntilAllTasksButTheCurrentDone()
        {
            int? currentId = Task.CurrentId;
            Task[] pending;
            while ((pending = this.Snapshot(currentId)).Length > 0)
            {
                if (this.cancellationTokenSource.IsCancellationRequested)
                {
                    return false;
                }

                WaitFor(pending);
            }

            return !this.cancellationTokenSource.IsCancellationRequested;
        }

        private Task[] Snapshot(int? exceptId)
        {
            lock (this.lockTasks)
            {
                return this.tasks.Where(t => !t.IsCompleted && t.Id != exceptId).ToArray();
            }
        }

        private static void WaitFor(Task[] pending)
        {
            try
            {
                Task.WaitAll(pending);
            }
            catch (AggregateException)
            {
                // A failed or cancelled task counts as done; the task itself reports its fault.
            }
        }
    }
}

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro
{
    /// <summary>
    /// Holds the application-wide set of jobs. Readers get a read-only snapshot, which is rebuilt
    /// after each change.
    /// </summary>
    internal sealed class ApplicationJobManagerService : IJobManager, IService
    {
        private readonly ISet<ProgressJob> jobs = new HashSet<ProgressJob>();
        private readonly object syncObject = new object();
        /// <summary>
        /// Null if no dispatcher was found at construction. WeakJobAdded is then never raised and no
        /// auto-purge is scheduled.
        /// </summary>
        [CanBeNull] private readonly Dispatcher dispatcher;
        /// <summary>
        /// Null means stale. It is set to null under syncObject whenever the set changes and is
        /// rebuilt by GetJobs.
        /// </summary>
        private IList<ProgressJob> jobsSnapshot;
        /// <summary>
        /// If there are more than 20 jobs after an Add, RemoveCompleted is queued on the
        /// dispatcher.
        /// </summary>
        private const int AutoPurgeThreshold = 20;
        private static readonly ProgressJob[] Empty = new ProgressJob[0];

        public ApplicationJobManagerService()
        {
            // Dispatcher and events existence of. 
            // When the manager needs to do dispatched work, or fire events, 
            // it does them only if the dispatcher is defined in the constructor.
            if (System.Windows.Application.Current != null)
            {
                this.dispatcher = System.Windows.Application.Current.Dispatcher;
            }
            else if (SynchronizationContext.Current is DispatcherSynchronizationContext)
            {
                this.dispatcher = Dispatcher.CurrentDispatcher;
            }
            else
            {
                Log4NetWrapper.GetLogger(typeof(ApplicationJobManagerService)).Warn("No running dispatcher found. ApplicationJobManager will not fire any events and will not auto-purge.");
            }
        }

        /// <summary>
        /// Fired when a ProgressJob is added.
        /// </summary>
        public event EventHandler WeakJobAdded;

        /// <summary>
        /// Adds a job to the application wide job controller.
        /// (Thread-safe.)
        /// </summary>
        public void Add([NotNull] ProgressJob job)
        {
            bool shouldPurge;
            lock (this.syncObject)
            {
                // The job set is a HashSet, so adding the same job twice keeps one entry.
                this.jobs.Add(job);
                InvalidateJobsSnapshot();
                shouldPurge = this.jobs.Count > AutoPurgeThreshold;
            }

            // Both run later on the dispatcher thread, outside the lock. The purge is queued
            // first, so at equal priority it runs before WeakJobAdded.
            if (this.dispatcher != null)
            {
                if (shouldPurge)
                {
                    this.dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(this.RemoveCompleted));
                }
                this.dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(this.OnJobAdded));
            }
        }

        /// <summary>
        /// Cancels all running jobs and waits at most timeoutMilliseconds for those with handles.
        /// </summary>
        public void CancelAllJobsAndWait(int timeoutMilliseconds)
        {
            // First every job is asked to cancel. Then the cancel handles of jobs that expose them
            // are set.
            foreach (ProgressJob job in this.GetJobs())
            {
                job.CancelAsync();
            }

            var waitHandlesToLock = new List<IGetJobHandles>();
            foreach (IGetJobHandles job in this.GetJobs().OfType<IGetJobHandles>())
            {
                EventWaitHandle jobCancelWaitHandle = job.GetCancelHandle();
                if (jobCancelWaitHandle != null)
                {
                    jobCancelWaitHandle.Set();
                    // Only jobs whose cancel handle was set are waited for below.
                    waitHandlesToLock.Add(job);
                }
            }

            // On STA threads, such as the WPF UI thread, the method returns without waiting for
            // the jobs to finish.
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.MTA)
            {
                // only MTA threads support the WaitAll feature
                IEnumerable<EventWaitHandle> waitHandles = waitHandlesToLock.Select(job => job.GetIsCompleteHandle()).Where(h => h != null);
                // Distinct is needed because WaitAll rejects an array that holds the same handle
                // twice.
                WaitHandle[] uniqueHandles = waitHandles.Distinct().ToArray();
                if (uniqueHandles.Length == 0)
                {
                    return;
                }
                try
                {
                    WaitHandle.WaitAll(uniqueHandles, timeoutMilliseconds);
                }
                catch (NotSupportedException)
                {
                    // WaitAll has a limit of 64 handles and might throw an 'Not Supported' exception. In this case we just wait for all handles
                    // in chunks of 64.
                    if (uniqueHandles.Length > 64)
                    {
                        // Each chunk of 64 waits at most 1000 ms. For example, 150 handles give
                        // chunks of 64, 64 and 22, so about 3 s at most.
                        int count = 0;
                        var tempHandles = new WaitHandle[64];
                        foreach (var handle in uniqueHandles)
                        {
                            tempHandles[count++] = handle;
                            if (count == 64)
                            {
                                WaitHandle.WaitAll(tempHandles, 1000);
                                count = 0;
                            }
                        }
                        if (count != 0)
                        {
                            WaitHandle.WaitAll(tempHandles.Take(count).ToArray(), 1000);
                        }
                    }
                    else
                    {
                        // With 64 or fewer handles the limit is not the cause, so the exception is
                        // passed on.
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Enumerates the jobs managed by this service.
        /// (Thread-safe.)
        /// </summary>
        [NotNull]
        public IList<ProgressJob> GetJobs()
        {
            lock (this.syncObject)
            {
                // All callers share one snapshot until the next change. The empty case reuses the
                // static Empty array.
                if (this.jobsSnapshot == null)
                {
                    if (this.jobs.Count == 0)
                    {
                        this.jobsSnapshot = Empty; // only one instance of empty array (less GC pressure)
                    }
                    else
                    {
                        this.jobsSnapshot = new ReadOnlyCollection<ProgressJob>(this.jobs.ToArray());
                    }
                }
                // this method can be safely called from background thread
                // because the collection will never change
                return this.jobsSnapshot;
            }
        }

        /// <summary>
        /// Removes a job from the application-wide job controller.
        /// (Thread-safe)
        /// </summary>
        public void Remove([NotNull] ProgressJob job)
        {
            lock (this.syncObject)
            {
                // The snapshot is dropped only if the job was actually in the set.
                if (this.jobs.Remove(job))
                {
                    InvalidateJobsSnapshot();
                }
            }
        }

        /// <summary>
        /// Permanently removes all completed jobs from the list.
        /// Occasionally, one would want to manually remove completed jobs from the list, for instance bcs.
        /// clicking on the GoTo button.
        /// </summary>
        public void RemoveCompleted()
        {
            // explicitly iterate through jobs snapshot here, because Update may change the jobs set that GetJobs returns
            IList<ProgressJob> jobsCollection = this.GetJobs();
            // Iterating the snapshot lets the loop remove jobs from the set without breaking
            // enumeration.
            foreach (ProgressJob job in jobsCollection)
            {
                job.Update(); // if the job's thread completed, the job's status should be changed at this point!
                if (job.Status == JobStatus.Completed)
                {
                    this.Remove(job);
                }
            }

            // don't have to invalidate snapshot here, because Remove does that if necessary
        }

        private void InvalidateJobsSnapshot()
        {
            this.jobsSnapshot = null;
        }

        private void OnJobAdded()
        {
            if (this.WeakJobAdded != null)
            {
                this.WeakJobAdded(this, EventArgs.Empty);
            }
        }
    }
}

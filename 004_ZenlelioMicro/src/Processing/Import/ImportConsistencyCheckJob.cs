/*
 * Runs an importer's consistency check as a job shown in the application job list, with progress
 * and cancellation. Start does all the work on the calling thread: it signals the started handle,
 * registers the job, runs the check, then signals completion and unregisters the job. Progress
 * arrives through the importer's ProgressChanged event and is stored for GetProgressInfo.
 */
namespace Zenlelio.Micro.Processing.Import
{
    using System.ComponentModel;
    using System.Threading;

    using Zenlelio.Micro;
    using Zenlelio.Micro.Diagnostics;

    public class ImportConsistencyCheckJob : IJobControl, IGetProgressInfo, IGetJobHandles
    {
        private ManualResetEvent cancelHandle;
        private ManualResetEvent completionHandle;
        private ManualResetEvent isStartedHandle;
        private int progress;
        
        private readonly IImageImporter importer;

        public ImportConsistencyCheckJob(IImageImporter importer)
        {
            this.importer = importer;
            // The handler is removed at the end of Start, so an instance reports progress for one
            // run only.
            this.importer.ProgressChanged += Importer_ProgressChanged;
        }

        private void Importer_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.progress = e.ProgressPercentage;
        }

        public void Start()
        {
            // Completion is cleared before started is set, and the reverse happens at the end, so
            // the two handles are never signaled at the same time.
            this.GetIsCompleteHandle().Reset();
            this.GetIsStartedHandle().Set();

            ProgressJob job = ProgressJob.Create(this, this, this);
            job.Name = "Import Consistency Check";
            ApplicationJobManager.Instance.Add(job);

            Thread.Sleep(1000);

            try
            {
                // With 2 steps, SequentialImageImporter.CheckConsistencyCore reports from 50 up to
                // 100, because its start value is 100 / 2.
                this.importer.CheckConsistency(2);
            }
            catch (System.Exception ex)
            {
                // Start runs on a background thread with no handler, so the failure goes to the
                // event log instead of ending the process.
                LocalEventLog.Instance.Add(LocalEventType.Error, ex);
            }

            // Reached even when the check throws, so the handles flip and the job is always
            // unregistered.
            this.GetIsStartedHandle().Reset();
            this.GetIsCompleteHandle().Set();
            ApplicationJobManager.Instance.Remove(job);
            this.importer.ProgressChanged -= Importer_ProgressChanged;
        }

        public bool CanCancel
        {
            get { return true; }
        }

        public bool CanPause
        {
            get { return false; }
        }

        public void Cancel()
        {
            // Only sets the importer's flag; how soon the work stops depends on where the importer
            // reads CancellationPending.
            this.importer.CancellationPending = true;
            this.GetCancelHandle().Set();
        }

        /// <summary>
        /// Pause and Resume do nothing, which matches CanPause returning false.
        /// </summary>
        public void Pause()
        {
        }

        public void Resume()
        {
        }

        public bool CanResume
        {
            get { return true; }
        }

        public ProgressInfo GetProgressInfo()
        {
            return new ProgressInfo(this.progress);
        }
       
        /// <summary>
        /// Gets a ManualResetEvent that is signaled while the job is running.
        /// </summary>
        /// <returns>A <see cref="ManualResetEvent"/> object.</returns>
        public EventWaitHandle GetIsStartedHandle()
        {
            if (this.isStartedHandle == null)
            {
                this.isStartedHandle = new ManualResetEvent(false);
            }

            return this.isStartedHandle;
        }

        /// <summary>
        /// Gets a ManualResetEvent that is signaled if the job is finished.
        /// </summary>
        /// <returns>A <see cref="ManualResetEvent"/> object.</returns>
        public EventWaitHandle GetIsCompleteHandle()
        {
            if (this.completionHandle == null)
            {
                this.completionHandle = new ManualResetEvent(false);
            }

            return this.completionHandle;
        }

        public EventWaitHandle GetIsUnpausedHandle()
        {
            // Returns null because this job cannot be paused.
            return null;
        }

        public EventWaitHandle GetCancelHandle()
        {
            // Created lazily like the other handles, so every caller gets the same instance.
            if (this.cancelHandle == null)
            {
                this.cancelHandle = new ManualResetEvent(false);
            }

            return this.cancelHandle;
        }
    }
}

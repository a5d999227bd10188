namespace Zenlelio.Micro.Jobs
{
    using System;
    using System.Collections.Generic;

    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Threading;

    /// <summary>
    /// Stores the information about a job.
    /// </summary>
    public class JobControl : IJobControl, INotifyPropertyChanged
    {

        protected JobControlTokenSource JobControlTokenSource { get; set; }

        protected PauseTokenSource PauseTokenSource { get; set; }

        protected CancellationTokenSource CancellationTokenSource { get; set; }

        protected IWorkerJob WorkerJob { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the local status is used instead of the worker job status.
        /// </summary>
        protected bool UseLocalStatus { get; set; }

        /// <summary>
        /// Gets or sets the locally tracked status of the job.
        /// </summary>
        protected JobStatus LocalJobStatus
        {
            get
            {
                return this.localJobStatus;
            }

            set
            {
                this.localJobStatus = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the job runs asynchronously.
        /// </summary>
        public bool RunsAsync { get; protected set; }

        /// <summary>
        /// Gets or sets a value indicating whether the method is currently running.
        /// </summary>
        public bool IsRunning { get; protected set; }

        /// <summary>
        /// Gets the name of this function.
        /// </summary>
        public string Name
        {
            get
            {
                // Read once into a local so a concurrent change of WorkerJob cannot cause a null
                // dereference between check and use.
                var workerJob = this.WorkerJob;
                return workerJob == null ? "n/a" : workerJob.Name;
            }
        }

        /// <summary>
        /// Gets or sets the start time of the function.
        /// </summary>
        /// <value>The start time.</value>
        /// <remarks>
        /// This property is only valid while the function is running.
        /// </remarks>
        public DateTime StartTimeUtc { get; set; }

        private TimeSpan? elapsedTimeFinal;

        /// <summary>
        /// Gets the time elapsed since starting the function.
        /// </summary>
        /// <value>The elapsed time.</value>
        public TimeSpan ElapsedTime
        {
            get
            {
                // While running this grows from StartTimeUtc; after StopTimer it is frozen at the
                // captured value until StartTimer clears it.
                return elapsedTimeFinal ?? (DateTime.UtcNow - this.StartTimeUtc);
            }
        }

        /// <summary>
        /// Gets the estimated time left for this function.
        /// </summary>
        /// <value>The estimated time left.</value>
        /// <remarks>
        /// If the estimated time could not be calculated the value will be <this langword="null"/>.
        /// </remarks>
        public TimeSpan? ExpectedRemainingTime
        {
            get
            {
                // Zero progress gives no basis for an estimate, so null is returned.
                if (!(this.ProgressPercentage < double.Epsilon))
                {
                    // Linear extrapolation from elapsed time: e.g. 30 s elapsed at 25 percent
                    // gives 30 * (100/25 - 1) = 90 s left. A value set explicitly takes
                    // precedence.
                    return this.ProgressExpectedRemainingTime ?? TimeSpan.FromMilliseconds(this.ElapsedTime.TotalMilliseconds * (100.0 / this.ProgressPercentage - 1.0));
                }

                return null;
            }
        }

        /// <summary>
        /// Gets or sets the last error reported during execution.
        /// </summary>
        /// <value>
        /// The last error reported during execution.
        /// </value>
        /// <remarks>
        /// When a method is started, this property is reset to <this keyword="null"/>.
        /// Returns <this keyword="null"/> when the job is still running or the last run was successfull, otherwise returns
        /// the error which occured during the last execution.
        /// </remarks>
        public Exception LastError { get; protected internal set; }

        /// <summary>
        /// Gets or sets the progress message.
        /// </summary>
        /// <value>The progress message.</value>
        /// <remarks>
        /// This property is only valid when the method m is running.
        /// </remarks>
        public string ProgressMessage
        {
            get
            {
                ExtendedJobStatus status = ExtendedStatus;
                if (status == ExtendedJobStatus.Cancelled)
                {
                    return this.progressMessage;
                }

                switch (this.ExtendedStatus)
                {
                    case ExtendedJobStatus.CancellationPending:
                    case ExtendedJobStatus.PausePending:
                    case ExtendedJobStatus.Running:
                    case ExtendedJobStatus.ResumePending:
                        break;

                    case ExtendedJobStatus.Paused:
                        break;

                    default:
                        break;
                }

                return this.progressMessage;
            }

            protected set
            {
                this.progressMessage = value;
            }
        }

        private string progressMessage;


        /// <summary>
        /// Gets the ability to cancel the job.
        /// </summary>
        public bool CanCancel
        {
            get
            {
                // With no worker job the job counts as active, so cancellability then depends only
                // on the token.
                IWorkerJob job = this.TryGetActiveJob();
                bool active = true;
                if (job != null)
                {
                    active = job.Status == JobStatus.Running || job.Status == JobStatus.Paused;
                }

                if (active == true)
                {
                    return this.CancellationToken.CanBeCanceled;
                }
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is cancellation requested.
        /// </summary>
        public bool IsCancellationRequested => this.CancellationToken.IsCancellationRequested;

        private ManualResetEvent startedHandle;

        /// <summary>
        /// Gets a wait handle that is set when the job has completed.
        /// </summary>
        public EventWaitHandle CompletedHandle
        {
            get
            {
                if (this.completedHandle == null)
                {
                    var resetEvent = new ManualResetEvent(false);
                    // Lazy creation without a lock: if another thread installed a handle first,
                    // the local one is disposed and the winner is returned.
                    if (Interlocked.CompareExchange(ref this.completedHandle, resetEvent, null) != null)
                    {
                        resetEvent.Dispose();
                    }
                }
                return this.completedHandle;
            }
        }

        private ManualResetEvent completedHandle;

        public EventWaitHandle StartedHandle
        {
            get            
         {
            if (this.startedHandle == null)
            {
               var resetEvent = new ManualResetEvent(false);
               // Same lock-free lazy creation as CompletedHandle.
               if (Interlocked.CompareExchange(ref this.startedHandle, resetEvent, null) != null)
               {
                  resetEvent.Dispose();
               }
            }
            return this.startedHandle;
         }
         }



        /// <summary>
        /// Gets a value indicating whether the execution has been paused.
        /// </summary>
        public bool IsPauseRequested => this.PauseToken.IsPauseRequested;

        /// <summary>
        /// Gets or sets a value indicating whether the progress is indeterminate.
        /// </summary>
        /// <value>
        /// <this keyword="true" /> if progress is indeterminate; otherwise, <this keyword="false" />.
        /// </value>
        /// <remarks>
        /// Default value is <this keyword="false" />.<br /><br />
        /// This property is only valid when the method is running.
        /// </remarks>
        public bool IsProgressIndeterminate { get; internal set; }

        /// <summary>
        /// Volatile because Pause and Resume may set it from a different thread than the one
        /// reading the status.
        /// </summary>
        private volatile JobStatus localJobStatus;

        /// <summary>
        /// Gets the execution status of this job.
        /// </summary>
        public JobStatus Status
        {
            get
            {
                // Collapses pending transitions to the state the job is still in: a pending pause
                // is still running, a pending resume is still paused.
                switch (this.ExtendedStatus)
                {
                    case ExtendedJobStatus.Running:
                    case ExtendedJobStatus.PausePending:
                    case ExtendedJobStatus.CancellationPending:
                        return JobStatus.Running;

                    case ExtendedJobStatus.Paused:
                    case ExtendedJobStatus.ResumePending:
                        return JobStatus.Paused;

                    default:
                        return JobStatus.Idle;
                }
            }
        }

        /// <summary>
        /// Gets the progress info.
        /// </summary>
        /// <value>The progress info.</value>
        public ProgressInfo ProgressInfo
        {
            get
            {
                IWorkerJob activeWorkerJob = this.TryGetActiveJob();

                if (activeWorkerJob == null)
                {
                    // No worker job is reported as fully complete.
                    return new ProgressInfo(100.0);
                }
                ProgressInfo progressInfo = activeWorkerJob.GetProgressInfo();
                if (progressInfo != null)
                {
                    return progressInfo;
                }
                // NaN marks indeterminate progress; the remaining time is then null as well.
                double? percentComplete = this.IsProgressIndeterminate ? double.NaN : this.ProgressPercentage;
                var startTime = this.StartTimeUtc;
                TimeSpan? expectedTimeLeft = this.IsProgressIndeterminate || this.ProgressPercentage < double.Epsilon ? null : this.ExpectedRemainingTime;
                var message = this.ProgressMessage;
                return new ProgressInfo(percentComplete, message, startTime, expectedTimeLeft, this.LastError);
            }
        }

        public ExtendedJobStatus ExtendedStatus
        {
            get
            {
                IWorkerJob job = this.TryGetActiveJob();
                if (job == null)
                {
                    return ExtendedJobStatus.Undefined;
                }

                var status = job.Status;
                // After Pause or Resume the locally set status overrides the worker job status
                // until the worker job completes.
                if (this.UseLocalStatus == true && status != JobStatus.Completed)
                {
                    status = this.LocalJobStatus;
                }

                switch (status)
                {
                    case JobStatus.Running:
                        PauseToken pauseToken = this.PauseToken;
                        // A pause request takes precedence over a cancellation request when both
                        // are pending.
                        if (pauseToken.IsPauseRequested == true)
                        {
                            return ExtendedJobStatus.PausePending;
                        }
                        else
                        {
                            CancellationToken cancellationToken = this.CancellationToken;
                            if (cancellationToken.IsCancellationRequested == true)
                            {
                                return ExtendedJobStatus.CancellationPending;
                            }
                            return ExtendedJobStatus.Running;
                        }

                    case JobStatus.Completed:
                        // A job that completed after cancellation was requested is reported as
                        // cancelled.
                        if (this.CancellationToken.IsCancellationRequested)
                        {
                            return ExtendedJobStatus.Cancelled;
                        }
                        return ExtendedJobStatus.Completed;

                    case JobStatus.Idle:
                        return ExtendedJobStatus.Idle;

                    case JobStatus.Paused:
                        pauseToken = this.PauseToken;
                        // Zero-timeout probe: if the pause handle is already signalled, resume has
                        // been requested but the job has not yet left the paused state.
                        bool canWait = pauseToken.WaitHandle.WaitOne(0);
                        if (canWait)
                        {
                            return ExtendedJobStatus.ResumePending;
                        }

                        return ExtendedJobStatus.Paused;

                    default:
                        return ExtendedJobStatus.Undefined;
                }
            }
        }

        /// <summary>
        /// Returns whether the job can be started.
        /// </summary>        
        public bool CanStart
        {
            get
            {
                IWorkerJob job = this.TryGetActiveJob();
                if (job == null)
                {
                    return true;
                }

                return job.Status == JobStatus.Idle || job.Status == JobStatus.Completed;
            }
        }

        /// <summary>
        /// Returns whether the job can be paused.
        /// </summary>
        /// <value><this langword="true"/> when the job is running and <see cref="IWorkerJob.CanPause"/> is 
        /// <this langword="true"/>. Returns <this langword="false"/> otherwise.</value>
        public bool CanPause
        {
            get
            {
                IWorkerJob job = this.TryGetActiveJob();
                return  job != null 
                 && job.Status == JobStatus.Running 
                 && job.CanPause;
            }
        }

        /// <summary>
        /// Returns whether the job is paused and can be resumed.
        /// </summary>
        public bool CanResume
        {
            get
            {
                IWorkerJob job = this.TryGetActiveJob();
                return job != null && job.Status == JobStatus.Paused;
            }
        }

        /// <summary>
        /// Gets a <see cref="System.Threading.CancellationToken"/> which allows you to interact with 
        /// the asynchronously executed method.
        /// </summary>
        /// <value>The <see cref="System.Threading.CancellationToken"/>.</value>
        public CancellationToken CancellationToken { get; protected set; }


        /// <summary>
        /// Gets a pause token which allows you to interact with 
        /// the asynchronously executed method.
        /// </summary>
        /// <value>The pause token.</value>
        public PauseToken PauseToken { get; protected set; }

        /// <summary>
        /// Gets a job control token which allows you to interact with 
        /// the asynchronously executed method.
        /// </summary>
        /// <value>The job control token.</value>
        public JobControlToken JobControlToken => this.JobControlTokenSource != null 
            ? this.JobControlTokenSource.Token 
            : Micro.Jobs.JobControlToken.None;



        /// <summary>
        /// Provides the completion status information.
        /// </summary>
        public CompletionStatus CompletionStatus
        {
            get
            {
                CompletionStatus status;
                if (this.IsRunning == true)
                {
                    status = CompletionStatus.Unknown;
                }
                else if (this.LastError != null)
                {
                    // An OperationCanceledException, as thrown by CheckCancel, counts as
                    // cancellation rather than error.
                    status = (this.LastError as OperationCanceledException) == null
                        ? CompletionStatus.ErrorOccurred : CompletionStatus.Cancelled;
                }
                else if (this.CancellationToken.IsCancellationRequested)
                {
                    status = CompletionStatus.Cancelled;
                }
                else
                {
                    status = CompletionStatus.Normal;
                }

                return status;
            }
        }

        public ObservableCollection<JobControl> JobHierarchy
        {
            get
            {
                return this.jobHierarchy ?? (this.jobHierarchy = new ObservableCollection<JobControl>());
            }
        }

        private ObservableCollection<JobControl> jobHierarchy;


        /// <summary>
        /// Checks whether the job should be canceled and throws a <see cref="OperationCanceledException"/> if so.
        /// </summary>
        public void CheckCancel()
        {
            if (this.IsCancellationRequested == true)
            {
                throw new OperationCanceledException();
            }
        }

        /// <summary>
        /// The other job shares the same tokens, so cancelling or pausing this job is seen by it
        /// too; the token sources are not shared.
        /// </summary>
        public void ShareTokens(JobControl other)
        {
            other.CancellationToken = this.CancellationToken;
            other.PauseToken = this.PauseToken;
        }

        #region INotifyProperyChanged Members

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Announces every derived property without comparing, then rebuilds the job hierarchy;
        /// callers poll this to refresh bindings.
        /// </summary>
        public void Update()
        {
            this.OnPropertyChanged("CanStart");
            this.OnPropertyChanged("CanCancel");
            this.OnPropertyChanged("CanPause");
            this.OnPropertyChanged("CanResume");
            this.OnPropertyChanged("Status");
            this.OnPropertyChanged("ExtendedStatus");
            this.OnPropertyChanged("ProgressInfo");
            this.UpdateJobHierarchy();
        }

        /// <summary>
        /// Wait while the job is running. It returns after a specified amount of time when the
        /// job has been completed or was canceled.
        /// </summary>
        /// <param name="millisecondsTimeout">The milliseconds timeout.</param>
        /// <returns><this keyword="true"/> when the job has been completed or canceled. Otherwise,
        /// <this keyword="false"/>.</returns>
        public bool Wait(int millisecondsTimeout)
        {
            // Polls every 10 ms, so the timeout is rounded up to a multiple of 10 and sleep drift
            // can extend it; a timeout of 0 or less returns false without checking.
            int sliceTime = 10;
            for (int time = 0; time < millisecondsTimeout; time += sliceTime)
            {
                ExtendedJobStatus status = this.ExtendedStatus;
                if (status == ExtendedJobStatus.Completed || status == ExtendedJobStatus.Cancelled)
                {
                    return true;
                }
                Thread.Sleep(sliceTime);
            }
            return false;
        }

        /// <summary>
        /// Cancels this job.
        /// </summary>
        public void Cancel()
        {
            // Repeated calls do nothing once cancellation is requested.
            if (this.CancellationToken.IsCancellationRequested == true)
            {
                return;
            }

            // The job control source takes precedence; the plain cancellation source is used only
            // when there is none.
            if (this.JobControlTokenSource != null)
            {
                this.JobControlTokenSource.Cancel();
            }
            else if (this.CancellationTokenSource != null)
            {
                this.CancellationTokenSource.Cancel();
            }
        }

        public void Pause()
        {
            if (this.PauseTokenSource != null)
            {
                this.PauseTokenSource.Pause();
                // Status is set locally because the worker job may not reflect the pause until it
                // reaches a pause point.
                this.LocalJobStatus = JobStatus.Paused;
                this.UseLocalStatus = true;
            }
        }

        /// <summary>
        /// Resume cncurrent execution.
        /// </summary>
        public void Resume()
        {
            if (this.PauseTokenSource != null)
            {
                this.PauseTokenSource.Continue();
                this.LocalJobStatus = JobStatus.Running;
                this.UseLocalStatus = true;
            }
        }

        /// <summary>
        /// Gets or sets the progress percentage.
        /// </summary>
        /// <value>The progress percentage.</value>
        public double ProgressPercentage { get; protected set; }

        /// <summary>
        /// Gets or sets the expected progress step.
        /// </summary>
        /// <value>The progress step.</value>
        public double ProgressStep { get; protected set; }

        /// <summary>
        /// Gets or sets the expected time left.
        /// </summary>
        /// <value>The expected time left.</value>
        protected TimeSpan? ProgressExpectedRemainingTime { get; set; }

        protected void InternalReset()
        {
            // Resetting during a run would clear progress and handles the running job still uses.
            if (this.IsRunning == true)
            {
                throw new InvalidOperationException("You may not reset a function that is still running.");
            }

            // Handles are reset only if already created; uncreated handles start unsignalled
            // anyway.
            if (this.completedHandle != null)
            {
                this.completedHandle.Reset();
            }

            if (this.startedHandle != null)
            {
                this.startedHandle.Reset();
            }

            this.ProgressPercentage = 0;
            this.ProgressMessage = string.Empty;
            this.IsProgressIndeterminate = false;
            this.LastError = null;
        }


        protected void StartTimer()
        {
            this.StartTimeUtc = DateTime.UtcNow;
            this.elapsedTimeFinal = null;
        }



        protected void StopTimer()
        {
            // Freezes ElapsedTime so it stops growing once the job ends.
            this.elapsedTimeFinal = DateTime.UtcNow - this.StartTimeUtc;
        }

        protected void SetCompleteHandle()
        {
            // Reading CompletedHandle creates the handle if nobody has read it yet, so a later
            // waiter finds it signalled.
            this.CompletedHandle.Set();
        }

        protected void SetStartedHandle()
        {
            if (this.startedHandle != null)
            {
                this.startedHandle.Set();
            }
        }

        /// <summary>
        /// Replaces items in place and trims the tail instead of clearing, so bound views see
        /// replacements rather than a full reset.
        /// </summary>
        private void UpdateJobHierarchy()
        {
            var jobModels = new List<JobControlHelper>();
            GetJobs(jobModels, this.WorkerJob);

            int oldCount = this.JobHierarchy.Count;
            int newCount = jobModels.Count;
            for (int modelIndex = 0; modelIndex < newCount; modelIndex++)
            {
                if (modelIndex < oldCount)
                {
                    var jobModel = jobModels[modelIndex];
                    this.JobHierarchy[modelIndex] = jobModel;
                }
                else
                {
                    this.JobHierarchy.Add(jobModels[modelIndex]);
                }
            }

            // Removes from the end so the indices still to be removed stay valid.
            for (int i = oldCount - 1; i >= newCount; i--)
            {
                this.JobHierarchy.RemoveAt(i);
            }
        }



        /// <summary>
        /// Flattens the chain of active children into a list, root first, one entry per level.
        /// </summary>
        void GetJobs(List<JobControlHelper> jobModels, IWorkerJob job)
        {          
            if (job == null)
            {
                return;
            }

            var jobModel = new JobControlHelper();
            jobModel.AttachTo(job, this.CancellationTokenSource, this.PauseTokenSource);
            jobModels.Add(jobModel);

            var childWorkerJob = job.GetActiveChild();
            if (childWorkerJob != null)
            {
                GetJobs(jobModels, childWorkerJob);
            }
        }

        private IWorkerJob TryGetActiveJob()
        {
            return this.WorkerJob;
        }


        #region INotifyProperyChanged Members

        private void OnPropertyChanged(string name)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion
        #endregion

    }
}

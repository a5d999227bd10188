using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace Zenlelio.Micro
{
    /// <summary>
    /// A job shown in the job list of the application: its name, message, status and progress,
    /// read from the work it watches (a background worker, a task, a job with handles, progress
    /// and control, or functions that give its progress and error) each time
    /// <see cref="Update"/> is called, and the commands to cancel, pause and resume it.
    /// </summary>
    public sealed class ProgressJob : IGetProgressInfo, IJobControl, IGetJobHandles, INotifyPropertyChanged
    {
        private readonly ManualResetEvent isStarted = new ManualResetEvent(true);
        private readonly ManualResetEvent isComplete = new ManualResetEvent(false);
        private readonly ManualResetEvent isUnpaused = new ManualResetEvent(true);
        private readonly ManualResetEvent cancel = new ManualResetEvent(false);

        private Func<double> percentCompleteFunc;
        private Func<bool> isCompletedFunc;
        private Func<Exception> errorFunc;
        private Action cancelAction;
        private IGetJobHandles jobHandles;
        private IGetProgressInfo progressSource;
        private IJobControl jobControl;
        private BackgroundWorker worker;
        private Task task;

        private string name;
        private string message;
        private JobStatus status = JobStatus.Running;
        private double percentComplete = double.NaN;
        private Exception lastError;
        private TimeSpan expectedRemainingTime;
        private DateTime timeStarted = DateTime.Now;
        private DateTime? timeCompleted;

        private ProgressJob()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the name of the job shown to the user.
        /// </summary>
        public string Name
        {
            get { return this.name; }
            set { this.SetField(ref this.name, value, "Name"); }
        }

        /// <summary>
        /// Gets or sets the message of the job shown to the user.
        /// </summary>
        public string Message
        {
            get { return this.message; }
            set { this.SetField(ref this.message, value, "Message"); }
        }

        /// <summary>
        /// Gets or sets whether the job is a service of the application rather than a job of the
        /// user.
        /// </summary>
        public bool IsService { get; set; }

        /// <summary>
        /// Gets or sets the part of the image that the job works on; null when none is given.
        /// </summary>
        public CyriTix.SubsetBounds Position { get; set; }

        public JobStatus Status
        {
            get { return this.status; }
        }

        /// <summary>
        /// Gets the percentage complete; NaN while unknown.
        /// </summary>
        public double PercentComplete
        {
            get { return this.percentComplete; }
        }

        public Exception LastError
        {
            get { return this.lastError; }
        }

        public DateTime TimeStarted
        {
            get { return this.timeStarted; }
        }

        /// <summary>
        /// Gets the time since the job started, up to its completion.
        /// </summary>
        public TimeSpan ElapsedTime
        {
            get { return (this.timeCompleted ?? DateTime.Now) - this.timeStarted; }
        }

        /// <summary>
        /// Gets the expected remaining time, reported by the job or estimated from its progress;
        /// zero while unknown.
        /// </summary>
        public TimeSpan ExpectedRemainingTime
        {
            get { return this.expectedRemainingTime; }
        }

        public bool CanCancel
        {
            get
            {
                if (this.status == JobStatus.Completed)
                {
                    return false;
                }

                if (this.jobControl != null)
                {
                    return this.jobControl.CanCancel;
                }

                return this.cancelAction != null || (this.worker != null && this.worker.WorkerSupportsCancellation);
            }
        }

        public bool CanPause
        {
            get { return this.status == JobStatus.Running && this.jobControl != null && this.jobControl.CanPause; }
        }

        public bool CanResume
        {
            get { return this.status == JobStatus.Paused && this.jobControl != null && this.jobControl.CanResume; }
        }

        /// <summary>
        /// Creates a job that watches a background worker: its reported progress, its completion
        /// and its error; cancelling asks the worker to cancel.
        /// </summary>
        public static ProgressJob Create(BackgroundWorker worker)
        {
            if (worker == null)
            {
                throw new ArgumentNullException("worker");
            }

            var job = new ProgressJob { worker = worker };
            worker.ProgressChanged += job.OnWorkerProgressChanged;
            worker.RunWorkerCompleted += job.OnWorkerCompleted;
            return job;
        }

        /// <summary>
        /// Creates a job that watches a task: it completes with the task and takes its error.
        /// </summary>
        public static ProgressJob Create(Task task)
        {
            if (task == null)
            {
                throw new ArgumentNullException("task");
            }

            return new ProgressJob { task = task };
        }

        /// <summary>
        /// Creates a job that reads its state from the handles, its progress from the progress
        /// source and is controlled through the job control.
        /// </summary>
        public static ProgressJob Create(IGetJobHandles jobHandles, IGetProgressInfo progressSource, IJobControl jobControl)
        {
            return new ProgressJob { jobHandles = jobHandles, progressSource = progressSource, jobControl = jobControl };
        }

        /// <summary>
        /// Creates a job whose progress (0 to 100) and error are read through the given functions;
        /// it completes at 100 percent. Cancelling calls the given action.
        /// </summary>
        public static ProgressJob Create(Func<double> percentComplete, Func<Exception> error, Action cancel)
        {
            return new ProgressJob { percentCompleteFunc = percentComplete, errorFunc = error, cancelAction = cancel };
        }

        /// <summary>
        /// Creates a job of unknown progress that completes when the given function says so.
        /// </summary>
        public static ProgressJob Create(Func<bool> isCompleted, Func<Exception> error, Action cancel)
        {
            return new ProgressJob { isCompletedFunc = isCompleted, errorFunc = error, cancelAction = cancel };
        }

        /// <summary>
        /// Reads the state of the watched work: progress, message, error and status.
        /// </summary>
        public void Update()
        {
            if (this.status == JobStatus.Completed)
            {
                return;
            }

            bool completed = false;
            if (this.progressSource != null)
            {
                ProgressInfo info = this.progressSource.GetProgressInfo();
                if (info != null)
                {
                    this.SetPercentComplete(info.PercentComplete);
                    if (info.Message != null)
                    {
                        this.Message = info.Message;
                    }

                    if (info.TimeStarted.HasValue)
                    {
                        this.timeStarted = info.TimeStarted.Value;
                    }

                    if (info.ExpectedRemainingTime.HasValue)
                    {
                        this.expectedRemainingTime = info.ExpectedRemainingTime.Value;
                    }

                    this.lastError = info.LastError ?? this.lastError;
                }
            }

            if (this.percentCompleteFunc != null)
            {
                this.SetPercentComplete(this.percentCompleteFunc());
                completed = this.percentComplete >= 100;
            }

            if (this.isCompletedFunc != null)
            {
                completed = this.isCompletedFunc();
            }

            if (this.errorFunc != null)
            {
                this.lastError = this.errorFunc() ?? this.lastError;
            }

            if (this.task != null && this.task.IsCompleted)
            {
                completed = true;
                if (this.task.IsFaulted)
                {
                    this.lastError = this.task.Exception.InnerException ?? this.task.Exception;
                }
                else if (this.task.IsCanceled)
                {
                    this.lastError = new OperationCanceledException();
                }
            }

            if (this.jobHandles != null)
            {
                EventWaitHandle complete = this.jobHandles.GetIsCompleteHandle();
                EventWaitHandle unpaused = this.jobHandles.GetIsUnpausedHandle();
                completed = complete != null && complete.WaitOne(0);
                if (!completed)
                {
                    this.SetStatus(unpaused != null && !unpaused.WaitOne(0) ? JobStatus.Paused : JobStatus.Running);
                }
            }

            if (completed || this.isComplete.WaitOne(0))
            {
                this.Complete();
            }
            else if (!double.IsNaN(this.percentComplete) && this.percentComplete > 0 && this.progressSource == null)
            {
                double elapsed = this.ElapsedTime.TotalSeconds;
                this.expectedRemainingTime = TimeSpan.FromSeconds(elapsed * (100 - this.percentComplete) / this.percentComplete);
            }
        }

        /// <summary>
        /// Asks the job to cancel; it completes when the work has stopped.
        /// </summary>
        public void CancelAsync()
        {
            if (!this.CanCancel)
            {
                return;
            }

            this.cancel.Set();
            if (this.jobControl != null)
            {
                this.jobControl.Cancel();
            }
            else if (this.cancelAction != null)
            {
                this.cancelAction();
            }
            else if (this.worker != null)
            {
                this.worker.CancelAsync();
            }
        }

        public void PauseAsync()
        {
            if (this.CanPause)
            {
                this.jobControl.Pause();
                this.isUnpaused.Reset();
                this.SetStatus(JobStatus.Paused);
            }
        }

        public void ResumeJob()
        {
            if (this.CanResume)
            {
                this.jobControl.Resume();
                this.isUnpaused.Set();
                this.SetStatus(JobStatus.Running);
            }
        }

        public ProgressInfo GetProgressInfo()
        {
            return new ProgressInfo(this.percentComplete, this.message, this.timeStarted, this.expectedRemainingTime, this.lastError);
        }

        void IJobControl.Cancel()
        {
            this.CancelAsync();
        }

        void IJobControl.Pause()
        {
            this.PauseAsync();
        }

        void IJobControl.Resume()
        {
            this.ResumeJob();
        }

        public EventWaitHandle GetIsStartedHandle()
        {
            return this.jobHandles != null ? this.jobHandles.GetIsStartedHandle() : this.isStarted;
        }

        public EventWaitHandle GetIsCompleteHandle()
        {
            return this.jobHandles != null ? this.jobHandles.GetIsCompleteHandle() : this.isComplete;
        }

        public EventWaitHandle GetIsUnpausedHandle()
        {
            return this.jobHandles != null ? this.jobHandles.GetIsUnpausedHandle() : this.isUnpaused;
        }

        public EventWaitHandle GetCancelHandle()
        {
            return this.jobHandles != null ? this.jobHandles.GetCancelHandle() : this.cancel;
        }

        private void OnWorkerProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.SetPercentComplete(e.ProgressPercentage);
        }

        private void OnWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.lastError = e.Error ?? (e.Cancelled ? new OperationCanceledException() : null);
            this.isComplete.Set();
            this.Complete();
        }

        private void Complete()
        {
            if (this.status != JobStatus.Completed)
            {
                this.timeCompleted = DateTime.Now;
                this.expectedRemainingTime = TimeSpan.Zero;
                this.isComplete.Set();
                this.SetStatus(JobStatus.Completed);
            }
        }

        private void SetPercentComplete(double value)
        {
            if (!value.Equals(this.percentComplete))
            {
                this.percentComplete = value;
                this.OnPropertyChanged("PercentComplete");
            }
        }

        private void SetStatus(JobStatus value)
        {
            if (this.status != value)
            {
                this.status = value;
                this.OnPropertyChanged("Status");
            }
        }

        private void SetField(ref string field, string value, string propertyName)
        {
            if (!string.Equals(field, value, StringComparison.Ordinal))
            {
                field = value;
                this.OnPropertyChanged(propertyName);
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

/*
 * Mirrors one ProgressJob as bindable properties for a single row of the job list. The owner calls
 * Update on a timer; Update copies the job's state into the properties and then calls the job's
 * own Update. Each setter raises PropertyChanged only when its value actually changes, which keeps
 * repeated polling quiet. Whether the time columns are shown is worked out from progress,
 * remaining time and status. The Can* flags ask WPF to re-evaluate commands, so the static
 * commands in JobListViewModel enable and disable as the job changes state.
 */
namespace Zenlelio.Micro.ViewModels
{
    using CyriTix;
    using System;
    using System.Windows;
    using System.Windows.Input;

    using Application;
    using Imaging;

    public class JobListItem : BindableObject
    {
        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>The message.</value>
        public string Message
        {
            get { return this.message; }
            set
            {
                // Skipping equal values matters because Update assigns every property on each
                // timer tick, and without this check every tick would redraw every binding.
                if (this.Message != value)
                {
                    this.message = value;
                    this.OnPropertyChanged("Message");
                }
            }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                if (this.Name != value)
                {
                    this.name = value;
                    this.OnPropertyChanged("Name");
                }
            }
        }

        public DateTime TimeStarted
        {
            get
            {
                return this.timeStarted;
            }
            set
            {
                if (this.TimeStarted != value)
                {
                    this.timeStarted = value;
                    // A new start time passes reset true, so the time columns may be hidden as
                    // well as shown. The Status setter passes false and can only show them.
                    this.UpdatedTimeSpanVisibility(true);

                    this.OnPropertyChanged("TimeStarted");
                }
            }
        }

        /// <summary>
        /// Backed by areTimeSpansVisible, which is changed only in UpdatedTimeSpanVisibility and
        /// cleared when Job is replaced.
        /// </summary>
        public Visibility TimeSpanVisibility
        {
            get
            {
                return this.areTimeSpansVisible ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public SubsetBounds Position
        {
            get
            {
                return this.position;
            }

            set
            {
                // The casts to object force a reference comparison, so any == overload on
                // SubsetBounds is bypassed. A new instance holding equal bounds still counts as a
                // change and raises Position.
                if ((object)this.Position != (object)value)
                {
                    this.position = value;

                    this.OnPropertyChanged("Position");
                }
            }
        }

        public TimeSpan ElapsedTime
        {
            get
            {
                return this.elapsedTime;
            }

            set
            {
                if (this.ElapsedTime != value)
                {
                    this.elapsedTime = value;

                    this.OnPropertyChanged("ElapsedTime");
                }
            }
        }

        public TimeSpan ExpectedRemainingTime
        {
            get
            {
                return this.expectedRemainingTime;
            }

            set
            {
                if (this.ExpectedRemainingTime != value)
                {
                    this.expectedRemainingTime = value;
                    // Reset is true only when the remaining time becomes zero. Example: the
                    // columns are visible and the remaining time drops from 10 to 3 minutes; the
                    // computed state is false, but without reset the columns stay visible. When it
                    // drops to 0 they are hidden.
                    this.UpdatedTimeSpanVisibility(value.Equals(TimeSpan.Zero));

                    this.OnPropertyChanged("ExpectedRemainingTime");
                }
            }
        }

        public Exception LastError
        {
            get
            {
                return this.lastError;
            }

            set
            {
                if (this.LastError != value)
                {
                    this.lastError = value;

                    this.OnPropertyChanged("LastError");
                }
            }
        }

        public double PercentComplete
        {
            get
            {
                // NaN in the field means "indeterminate", and bindings then see 0 instead of NaN.
                return this.IsIndeterminate ? 0 : this.percentComplete;
            }

            set
            {
                var percentCompleteBefore = this.percentComplete;
                var percentCompleteAfter = value;
                var isIndeterminateBefore = this.IsIndeterminate;

                // Because NaN never equals itself, assigning NaN while the field already holds NaN
                // still passes this test and raises PercentComplete again.
                if (percentCompleteBefore != percentCompleteAfter)
                {
                    this.percentComplete = percentCompleteAfter;

                    // The XOR is true only when the value crossed between NaN and a number, in
                    // either direction, so IsIndeterminate is raised just on that flip.
                    if (this.IsIndeterminate ^ isIndeterminateBefore)
                    {
                        this.OnPropertyChanged("IsIndeterminate");
                    }

                    this.OnPropertyChanged("PercentComplete");
                }
            }
        }

        public bool IsIndeterminate
        {
            get
            {
                return Double.IsNaN(this.percentComplete);
            }
        }

        public JobStatus Status
        {
            get
            {
                return this.status;
            }

            set
            {
                if (this.Status != value)
                {
                    this.status = value;

                    // Passing false means a status change can show the time columns but cannot
                    // hide them. Pausing a job whose columns are shown leaves them visible.
                    this.UpdatedTimeSpanVisibility(false);

                    this.OnPropertyChanged("Status");
                }
            }
        }

        internal bool CanCancel
        {
            get
            {
                return this.canCancel;
            }

            private set
            {
                if (this.CanCancel != value)
                {
                    this.canCancel = value;
                    // The commands read CanCancel, CanPause and CanResume in their can-execute
                    // checks, so requery is requested to make buttons update at once instead of
                    // waiting for WPF's next input-driven requery.
                    CommandManager.InvalidateRequerySuggested();

                    this.OnPropertyChanged("CanCancel");
                }
            }
        }

        internal bool CanPause
        {
            get
            {
                return this.canPause;
            }

            private set
            {
                if (this.CanPause != value)
                {
                    this.canPause = value;
                    CommandManager.InvalidateRequerySuggested();

                    this.OnPropertyChanged("CanPause");
                }
            }
        }

        internal bool CanResume
        {
            get
            {
                return this.canResume;
            }

            private set
            {
                if (this.CanResume != value)
                {
                    this.canResume = value;
                    CommandManager.InvalidateRequerySuggested();

                    this.OnPropertyChanged("CanResume");
                }
            }
        }

        #region Remarks

        /// <summary>
        /// Gets or sets the job. When setting this property the view know that it has to rebind
        /// </summary>
        /// <value>The job.</value>
        protected internal ProgressJob Job
        {
            get
            {
                return this.job;
            }

            // Replacing the job does not copy any of its values; the properties keep their old
            // values until the next Update. The empty property name tells WPF bindings that every
            // property may have changed.
            set
            {
                this.job = value;

                this.areTimeSpansVisible = false;

                this.OnPropertyChanged(String.Empty);
            }
        }

        #endregion Remarks

        /// <summary>
        /// The remaining time must be above five minutes before the elapsed and remaining columns
        /// are shown.
        /// </summary>
        public static readonly TimeSpan TimeSpanVisibilityThreshold = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Looked up once, when the type is first used, so a later language change does not reach
        /// this text.
        /// </summary>
        private static readonly string PausedMessage = Localizer.Instance.GetString("Progress_PausedMessage", "Paused");

        private ProgressJob job;
        private string message;
        private string name;
        private DateTime timeStarted;
        private TimeSpan elapsedTime;
        private TimeSpan expectedRemainingTime;
        private SubsetBounds position;
        private double percentComplete;
        private JobStatus status;
        private Exception lastError;
        private bool canPause;
        private bool canResume;
        private bool canCancel;
        private bool areTimeSpansVisible;

        /// <summary>
        /// Only stores the job; every property keeps its default value until the first call to
        /// Update.
        /// </summary>
        public JobListItem(ProgressJob job)
        {
            this.job = job;
        }

        public void Update()
        {
            // With no job the row is reset to a blank Idle state with all actions disabled.
            if (this.job == null)
            {
                this.Status = JobStatus.Idle;
                this.Message = String.Empty;
                this.Name = String.Empty;
                this.ElapsedTime = TimeSpan.Zero;
                this.ExpectedRemainingTime = TimeSpan.Zero;
                this.PercentComplete = 0;
                this.CanCancel = false;
                this.CanResume = false;
                this.CanPause = false;
                this.Position = null;
            }
            else
            {
                // A finished job is taken out of ApplicationJobManager, but this row is still
                // filled from it on this call. The row itself is removed when the list next
                // rebuilds.
                if (this.job.Status == JobStatus.Completed && ApplicationContext.Current != null)
                {
                    ApplicationJobManager.Instance.Remove(this.job);
                }

                // While the job is paused, the fixed localized text is shown instead of the job's
                // own message.
                this.Message = this.job.Status == JobStatus.Paused ? PausedMessage : this.job.Message;
                this.Name = this.job.Name;
                this.ElapsedTime = this.job.ElapsedTime;
                // Visibility is recalculated in the ExpectedRemainingTime, TimeStarted and Status
                // setters using whatever values are already stored. Because ExpectedRemainingTime
                // is copied before PercentComplete, its check sees the previous percentage.
                this.ExpectedRemainingTime = this.job.ExpectedRemainingTime;
                this.PercentComplete = this.job.PercentComplete;
                this.TimeStarted = this.job.TimeStarted;
                this.LastError = this.job.LastError;
                this.Status = this.job.Status;
                this.Position = this.job.Position;
                this.CanCancel = this.job.CanCancel;
                this.CanResume = this.job.CanResume;
                this.CanPause = this.job.CanPause;

                // The job's Update runs after its values are copied, so what this row shows comes
                // from before that call and catches up on the next tick.
                this.job.Update();
            }
        }

        private void UpdatedTimeSpanVisibility(bool reset)
        {
            var areTimeSpansVisibleBefore = this.areTimeSpansVisible;
            // Example: 40 percent complete, 12 minutes remaining and not paused gives true. The
            // same job with 3 minutes remaining, or paused, gives false.
            var areTimeSpansVisibleAfter = this.PercentComplete > 1.1 && this.ExpectedRemainingTime > JobListItem.TimeSpanVisibilityThreshold && this.Status != JobStatus.Paused;

            if (areTimeSpansVisibleBefore ^ areTimeSpansVisibleAfter)
            {
                // Showing the columns is always allowed. Hiding them needs reset, which keeps them
                // from flickering while the estimate moves around the threshold.
                if (areTimeSpansVisibleAfter || reset)
                {
                    this.areTimeSpansVisible = areTimeSpansVisibleAfter;

                    this.OnPropertyChanged("TimeSpanVisibility");
                }
            }
        }
    }
}

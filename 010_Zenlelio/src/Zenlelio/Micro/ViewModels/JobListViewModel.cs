/*
 * Keeps a sorted, filtered list of JobListItem rows in step with ApplicationJobManager while the
 * list is visible. A DispatcherTimer calls UpdateItems every 300 ms. UpdateItems adds and removes
 * rows when the manager returns a different job list or an update is forced, then updates every
 * row, and also updates jobs the filter hides. Hiding the list stops the timer and clears both the
 * rows and the cached job list. The static commands take either a row or this viewmodel as their
 * parameter, so views bind them with a CommandParameter.
 */
namespace Zenlelio.Micro.ViewModels
{
    using Zenlelio.Micro.Core;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Threading;

    public class JobListViewModel : BindableObject
    {
        /// <summary>
        /// The parameter for the per-job commands is the JobListItem of the row.
        /// </summary>
        public static ICommand Pause
        {
            get { return JobListViewModel.pauseCommand; }
        }

        public static ICommand Cancel
        {
            get { return JobListViewModel.cancelCommand; }
        }

        public static ICommand Resume
        {
            get { return JobListViewModel.resumeCommand; }
        }

        public static ICommand Remove
        {
            get { return JobListViewModel.removeCommand; }
        }

        /// <summary>
        /// The parameter for the all-job commands is the JobListViewModel itself.
        /// </summary>
        public static ICommand PauseAll
        {
            get { return JobListViewModel.pauseAll; }
        }

        public static ICommand CancelAll
        {
            get { return JobListViewModel.cancelAll; }
        }

        public static ICommand ResumeAll
        {
            get { return JobListViewModel.resumeAll; }
        }

        public bool IsVisible
        {
            get
            {
                return this.isVisible;
            }

            set
            {
                if (this.IsVisible ^ value)
                {
                    this.isVisible = value;

                    if (value)
                    {
                        // The rebuild is forced because the rows were cleared when the list was
                        // last hidden.
                        this.timer.Start();
                        this.UpdateItems(true);
                    }
                    else
                    {
                        this.timer.Stop();
                        this.items.Clear();
                        // With the cached job list set to null, DoForAllJobs does nothing and
                        // AnyJob returns false, so the all-job commands stay disabled while the
                        // list is hidden.
                        this.jobs = null;
                    }

                    this.OnPropertyChanged("IsVisible");
                }
            }
        }

        public bool AreServicesVisible
        {
            get
            {
                return this.areServicesVisible;
            }

            set
            {
                var areServicesVisibleBefore = this.areServicesVisible;
                var areServicesVisibleAfter = value;

                if (!areServicesVisibleBefore.Equals(areServicesVisibleAfter))
                {
                    this.areServicesVisible = areServicesVisibleAfter;

                    // While the list is hidden the rows are not rebuilt here; showing the list
                    // forces a rebuild that applies the new filter.
                    if (this.IsVisible)
                    {
                        this.UpdateItems(true);
                    }

                    this.OnPropertyChanged("AreServicesVisible");
                }
            }
        }

        public bool AreIdleJobsVisible
        {
            get
            {
                return this.areIdleJobsVisible;
            }

            set
            {
                var areIdleJobsVisibleBefore = this.areIdleJobsVisible;
                var areIdleJobsVisibleAfter = value;

                if (!areIdleJobsVisibleBefore.Equals(areIdleJobsVisibleAfter))
                {
                    this.areIdleJobsVisible = areIdleJobsVisibleAfter;

                    if (this.IsVisible)
                    {
                        this.UpdateItems(true);
                    }

                    this.OnPropertyChanged("AreIdleJobsVisible");
                }
            }
        }

        /// <summary>
        /// Reads and writes the polling timer's interval directly; the constructor sets it to 300
        /// ms.
        /// </summary>
        public TimeSpan TimerInterval
        {
            get
            {
                return this.timer.Interval;
            }

            set
            {
                this.timer.Interval = value;
            }
        }

        public IList<JobListItem> Items
        {
            get
            {
                return this.items;
            } 
        }

        /// <summary>
        /// Rows are keyed by their Job, so Remove(job) in UpdateItems removes a row by its job.
        /// This only works while an item's Job stays the same.
        /// </summary>
        private readonly ObservableKeyedCollection<ProgressJob, JobListItem> items = new SimpleObservableKeyedCollection<ProgressJob, JobListItem>(item => item.Job);
        private readonly DispatcherTimer timer;
        private IList<ProgressJob> jobs;
        private bool isVisible;
        private bool areServicesVisible;
        private bool areIdleJobsVisible;

        public JobListViewModel()
        {
            // The timer runs on the dispatcher of the thread that builds this viewmodel, so ticks,
            // and the changes they make to the rows, happen on that UI thread.
            this.timer = new DispatcherTimer(TimeSpan.FromMilliseconds(300), DispatcherPriority.Normal, this.OnTimerTick, Dispatcher.CurrentDispatcher);
            this.timer.Stop();

            var itemsView = CollectionViewSource.GetDefaultView(this.items);
            // Sorting is applied to the default collection view, so any view bound to Items shows
            // the oldest job first, whatever order rows were added in.
            itemsView.SortDescriptions.Add(new SortDescription("TimeStarted", ListSortDirection.Ascending));
        }

        /// <summary>
        /// A job is shown only if it is not null, is not Idle unless idle jobs are shown, and is
        /// not a service unless services are shown.
        /// </summary>
        private bool Filter(ProgressJob job)
        {
            return job != null && (this.AreIdleJobsVisible || job.Status != JobStatus.Idle) && (this.AreServicesVisible || !job.IsService);
        }

        #region Remarks

        private void OnTimerTick(object sender, EventArgs e)
        {
            this.UpdateItems(false);
        }

        private void UpdateItems(bool force)
        {
            var jobs = ApplicationJobManager.Instance.GetJobs();

            // The != compares references, so the rows are rebuilt only when the manager hands back
            // a different list instance or the caller forces it.
            if (force || jobs != this.jobs)
            {
                // oldjobs holds the jobs that should be shown now; newjobs holds the jobs whose
                // rows exist already.
                var oldjobs = jobs.Where(this.Filter).ToArray();
                var newjobs = this.items.Select(item => item.Job).ToArray();

                this.jobs = jobs;

                if (oldjobs.Length == 0)
                {
                    this.items.Clear();
                }
                else if (newjobs.Length == 0)
                {
                    foreach (var job in oldjobs)
                    {
                        this.items.Add(new JobListItem(job));
                    }
                }
                else
                {
                    // Except works by each job's equality. New rows are added and obsolete rows
                    // are removed; rows for jobs in both sets are kept, and so is their state.
                    foreach (var job in oldjobs.Except(newjobs))
                    {
                        this.items.Add(new JobListItem(job));
                    }

                    foreach (var job in newjobs.Except(oldjobs))
                    {
                        this.items.Remove(job);
                    }
                }
            }

            // Every row is updated on every tick, whether or not the rows were rebuilt.
            foreach (var item in this.items)
            {
                item.Update();
            }
            
            // Jobs the filter hides still get Update on each tick, so they keep progressing even
            // though no row is shown for them.
            foreach (var job in this.jobs.Where(job => !this.Filter(job)))
            {
                job.Update();
            }
        }

        /// <summary>
        /// Works on the cached manager list, so it also reaches jobs the filter hides.
        /// </summary>
        private void DoForAllJobs(Action<ProgressJob> action)
        {
            if (this.jobs != null)
            {
                foreach (var job in this.jobs)
                {
                    action(job);
                }
            }
        }

        private bool AnyJob(Predicate<ProgressJob> match)
        {
            return this.jobs != null && this.jobs.Any(job => match(job));
        }

        #endregion Remarks

        #region Commands

        /// <summary>
        /// The can-execute check reads the row's CanPause, which is refreshed by Update; its setter
        /// asks WPF to requery the commands.
        /// </summary>
        private static readonly ICommand pauseCommand = new RelayCommand<JobListItem>(item => item.Job.PauseAsync(), item => item != null && item.CanPause);
        private static readonly ICommand cancelCommand = new RelayCommand<JobListItem>(item => item.Job.CancelAsync(), item => item != null && item.CanCancel);
        private static readonly ICommand resumeCommand = new RelayCommand<JobListItem>(item => item.Job.ResumeJob(), item => item != null && item.CanResume);
        /// <summary>
        /// The job and the row are refreshed first, so removal acts on current state. The job is
        /// taken out of the manager only if it is still Finished after that refresh.
        /// </summary>
        private static readonly ICommand removeCommand = new RelayCommand<JobListItem>(item =>
                                                                                                {
                                                                                                    item.Job.Update();
                                                                                                    item.Update();

                                                                                                    if (item.Job.Status == JobStatus.Completed)
                                                                                                    {
                                                                                                        ApplicationJobManager.Instance.Remove(item.Job);
                                                                                                    }
                                                                                                }, item => item != null && item.Job != null && item.Status == JobStatus.Completed);

        /// <summary>
        /// Each all-job action goes to every cached job, including hidden ones, and the command is
        /// enabled when any cached job allows it.
        /// </summary>
        private static readonly ICommand pauseAll = new RelayCommand<JobListViewModel>(self => self.DoForAllJobs(job => job.PauseAsync()), self => self != null && self.AnyJob(job => job.CanPause));
        private static readonly ICommand cancelAll = new RelayCommand<JobListViewModel>(self => self.DoForAllJobs(job => job.CancelAsync()), self => self != null && self.AnyJob(job => job.CanCancel));
        private static readonly ICommand resumeAll = new RelayCommand<JobListViewModel>(self => self.DoForAllJobs(job => job.ResumeJob()), self => self != null && self.AnyJob(job => job.CanResume));

        #endregion Commands
    }
}

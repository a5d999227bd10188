/*
 * Shows a job and service list whose view model exists only while the control is visible. Each
 * time the control becomes visible a new view model is created and configured, and hiding the
 * control drops the reference, so nothing stays bound while it is hidden.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.ViewModels;

namespace Zenlelio.Micro.Controls
{
    public partial class JobListControl : ExtendedUserControl
    {
        #region JobListViewModel Dependency Property

        /// <summary>
        /// The default is null, so the control has no view model until it is first shown.
        /// </summary>
        public static readonly DependencyProperty JobListViewModelProperty =
            DependencyProperty.Register("JobListViewModel",
                                        typeof(JobListViewModel),
                                        typeof(JobListControl),
                                        new UIPropertyMetadata(null));

        public JobListViewModel JobListViewModel
        {
            get { return (JobListViewModel)this.GetValue(JobListViewModelProperty); }
            set { this.SetValue(JobListViewModelProperty, value); }
        }

        #endregion

        public JobListControl()
        {
            InitializeComponent();
        }

        private void OnVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                // Each showing gets a fresh view model with a one-second timer interval and with
                // idle jobs and services both included.
                this.JobListViewModel = new JobListViewModel();
                this.JobListViewModel.TimerInterval = TimeSpan.FromSeconds(1.0);
                this.JobListViewModel.AreIdleJobsVisible = true;
                this.JobListViewModel.AreServicesVisible = true;
                this.JobListViewModel.IsVisible = true;
            }
            else
            {
                if (this.JobListViewModel != null)
                {
                    this.JobListViewModel.IsVisible = false;
                }

                this.JobListViewModel = null;
            }
        }
    }
}

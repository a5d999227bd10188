/*
 * Shows the loaded assemblies through an AssemblyListViewModel the control creates itself, and
 * refreshes the list only while the control is visible. When the control becomes visible, a timer
 * fires once after 100 ms and then every second. When the control is hidden, the timer is stopped
 * and discarded.
 */
using System;
using System.Windows;
using System.Windows.Threading;

using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.ViewModels;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Interaction logic for AssemblyListControl.xaml
    /// </summary>
    public partial class AssemblyListControl
        : ExtendedUserControl
    {
		#region Fields
		
		private DispatcherTimer timer;

		#endregion // Fields


        #region Construction

        /// <summary>
        /// Initializes a new instance of the AssemblyListControl class.
        /// </summary>
        public AssemblyListControl()
        {
            this.InitializeComponent();

            // Setup it's view model
            this.DataContext = new AssemblyListViewModel();
        }

        #endregion // Construction


        #region Protected Methods

        /// <summary>
        /// Reacts to changes of IsVisible only.
        /// </summary>
        protected override void OnPropertyChanged(
            DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property.Name == "IsVisible")
            {
                if (this.IsVisible)
                {
                    // A new timer is built on every show with a 100 ms first interval, because the
                    // tick handler raises the interval to 1000 ms and a hidden control drops its
                    // timer.
                    if (this.timer == null)
                    {
                        this.timer = new DispatcherTimer();
                        this.timer.Tick += this.OnTimerTick;
                        this.timer.Interval = TimeSpan.FromMilliseconds(100);
                    }

                    this.timer.Start();
                }
                else
                {
                    // The timer is set to null after stopping, so the next show starts again with
                    // the quick first refresh.
                    this.timer.Stop();
                    this.timer = null;
                }
            }
        }

        #endregion // Protected Methods


        #region Event Handling

        /// <summary>
        /// Stopping before Update prevents ticks from piling up while Update runs, and restarting
        /// afterwards measures each second from the end of the refresh. DispatcherTimer ticks on
        /// the UI thread, so Update runs there. The cast throws if DataContext was replaced by
        /// another type.
        /// </summary>
        private void OnTimerTick(object sender, EventArgs e)
        {
            this.timer.Stop();
            this.timer.Interval = TimeSpan.FromMilliseconds(1000);

            AssemblyListViewModel viewModel =
                (AssemblyListViewModel)this.DataContext;

            // After this first tick the interval is 1000 ms, for example a show at time 0
            // refreshes at about 0.1 s, then 1.1 s, 2.1 s, plus the time each Update takes.
            viewModel.Update();

            this.timer.Start();
        }

        #endregion // Event Handling

    }
}

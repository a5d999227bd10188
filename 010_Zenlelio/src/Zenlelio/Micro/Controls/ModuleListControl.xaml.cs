/*
 * Shows the loaded modules through a ModuleListViewModel the control creates itself. The
 * constructor fills the list once, so data exists before the first show. While the control is
 * visible, a timer refreshes the list 100 ms after it appears and then every second. Hiding the
 * control stops the timer and drops it.
 */
using System;
using System.Windows;
using System.Windows.Threading;

using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.ViewModels;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Interaction logic for ModuleListControl.xaml
    /// </summary>
    public partial class ModuleListControl
        : ExtendedUserControl
    {
		#region Fields
		
		private DispatcherTimer timer;

		#endregion // Fields


        #region Construction

        /// <summary>
        /// Initializes a new instance of the ModuleListControl class.
        /// </summary>
        public ModuleListControl()
        {
            // After the XAML is loaded the view model is created and updated once, so the list is
            // filled even before the control first becomes visible.
            this.InitializeComponent();

            // Setup it's view model
            this.DataContext = new ModuleListViewModel();
            ((ModuleListViewModel)this.DataContext).Update();
        }

        #endregion // Construction


        #region Protected Methods

        /// <summary>
        /// Only IsVisible changes start or stop the refresh timer; other properties pass through to
        /// the base class.
        /// </summary>
        protected override void OnPropertyChanged(
            DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property.Name == "IsVisible")
            {
                if (this.IsVisible)
                {
                    if (this.timer == null)
                    {
                        // Each show builds a fresh timer with a 100 ms first interval, since the
                        // previous timer was discarded on hide after its interval had been raised
                        // to 1000 ms.
                        this.timer = new DispatcherTimer();
                        this.timer.Tick += this.OnTimerTick;
                        this.timer.Interval = TimeSpan.FromMilliseconds(100);
                    }

                    this.timer.Start();
                }
                else
                {
                    this.timer.Stop();
                    this.timer = null;
                }
            }
        }

        #endregion // Protected Methods


        #region Event Handling

        /// <summary>
        /// Stops the timer while Update runs on the UI thread so ticks cannot overlap, then
        /// restarts it so the next refresh comes one second after this one ends.
        /// </summary>
        private void OnTimerTick(object sender, EventArgs e)
        {
            this.timer.Stop();
            // Changing the interval while the timer is stopped turns the quick first refresh into
            // the regular one-second cycle.
            this.timer.Interval = TimeSpan.FromMilliseconds(1000);

            ModuleListViewModel viewModel = 
                (ModuleListViewModel)this.DataContext;

            viewModel.Update();

            this.timer.Start();
        }

        #endregion // Event Handling

    }
}

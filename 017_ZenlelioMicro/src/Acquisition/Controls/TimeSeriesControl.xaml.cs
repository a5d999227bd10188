/*
 * Code-behind for the time-series panel, whose DataContext is expected to be a
 * TransactedExperimentViewModel. Each switch in TimeSeriesViewModel.Switches is shown as a button.
 * Clicking a button executes the switch while an experiment or continuous run is active; otherwise
 * it opens one reused popup that hosts a TimeSeriesSwitchControl for that switch. The switch
 * control holds a reference back to this panel, so it can reach DeleteSwitch.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Reflection;


namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for TimeSeriesControl.xaml
    /// </summary>
    [SupportsAdvancedMode(true)]
    public partial class TimeSeriesControl : ExtendedUserControl
    {
        #region MEMBERS
        /// <summary>
        /// Created on the first switch click made outside a run, then reused. Only its anchor,
        /// offsets and DataContext change from one click to the next.
        /// </summary>
        ElementPopup elementPopup;
        #endregion MEMBERS

        #region METHODS
        #region CTOR

        public TimeSeriesControl()
            : base()
        {
            this.InitializeComponent();
        }

        #endregion CTOR

        #region INTERNAL METHODS

        /// <summary>
        /// Removes the switch from the view model's list and then closes the popup. The popup is
        /// closed even when no view model is found, so it never stays open on a deleted switch.
        /// </summary>
        internal void DeleteSwitch(TimeSeriesSwitch timeSeriesSwitch)
        {
            Acquisition.ViewModels.TransactedExperimentViewModel viewModel = this.DataContext as Acquisition.ViewModels.TransactedExperimentViewModel;
            if (null != viewModel && null != viewModel.TimeSeriesViewModel)
            {
                viewModel.TimeSeriesViewModel.Switches.Remove(timeSeriesSwitch);
            }

            if (null != this.elementPopup)
            {
                this.elementPopup.StaysOpen = false;
                this.elementPopup.IsOpen = false;
            }
        }
        #endregion INTERNAL METHODS
        #region [U I - E V E N T S]

        private void SwitchButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (null == button)
            {
                return;
            }

            TimeSeriesSwitch timeSeriesSwitch = button.DataContext as TimeSeriesSwitch;
            Acquisition.ViewModels.TransactedExperimentViewModel viewModel = this.DataContext as Acquisition.ViewModels.TransactedExperimentViewModel;
            if (null != viewModel && null != viewModel.TimeSeriesViewModel)
            {   // if the experiment is running then we are executing the switch here...
                // During an experiment or continuous run the switch is executed at once. The
                // editing popup is offered only when neither kind of run is active.
                if (viewModel.IsExperimentRunning || viewModel.IsContinuousRunning)
                {
                    viewModel.TimeSeriesViewModel.ExecuteSwitch(timeSeriesSwitch);
                }
                else
                {
                    if (null == this.elementPopup)
                    {
                        // The popup keeps the TimeSeriesViewModel captured here, even if
                        // DataContext later changes.
                        this.CreateElementPopup(viewModel.TimeSeriesViewModel);
                    }
                    this.elementPopup.PlacementTarget = button;
                    // With relative placement, the offsets are measured from the button's top-left
                    // corner. For example, a button 30 high and 60 wide with a margin of 2 gives
                    // offsets of 17 and 45.
                    this.elementPopup.VerticalOffset = button.ActualHeight - button.Margin.Bottom - 11d;
                    this.elementPopup.HorizontalOffset = button.ActualWidth - button.Margin.Right - 13d;

                    // Setting DataContext to the clicked switch lets the shared hosted control
                    // edit whichever switch opened it.
                    this.elementPopup.DataContext = timeSeriesSwitch;
                    this.elementPopup.IsOpen = true;
                }

            }
        }
        #endregion [U I - E V E N T S]


        void CreateElementPopup(Acquisition.ViewModels.TimeSeriesViewModel timeSeriesViewModel)
        {
            this.elementPopup = new ElementPopup();
            this.elementPopup.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
            this.elementPopup.IsFloatable = false;
            this.elementPopup.AdvancedModeVisibility = Visibility.Collapsed;
            TimeSeriesSwitchControl timeSeriesSwitchControl = new TimeSeriesSwitchControl();
            timeSeriesSwitchControl.TimeSeriesViewModel = timeSeriesViewModel;
            timeSeriesSwitchControl.TimeSeriesControl = this;
            this.elementPopup.Content = timeSeriesSwitchControl;

            this.elementPopup.StaysOpen = false;

        }

        #endregion METHODS
    }
}

/*
 * Keeps a horizontal bar of five start/stop buttons (autofocus, auto exposure, live, continuous,
 * snap) in step with the matching running flags of a TransactedExperimentViewModel taken from
 * DataContext. On Loaded the control subscribes to the view model's PropertyChanged and refreshes
 * every button. After that, each change notification refreshes only the button whose flag changed,
 * and Unloaded removes the subscription. Each refresh sets the button's IsStarted and swaps its
 * Command between the Start and Stop routed command of the same operation. The snap button's
 * visibility follows the SnapVisibility dependency property through an ElementName binding in the
 * markup.
 */
namespace Zenlelio.Micro.Acquisition.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    using Zenlelio.Micro.Acquisition.ViewModels;
    using Zenlelio.Micro.Application;
    using Zenlelio.Micro.CoreControls;

    /// <summary>
    ///     Interaction logic for AcquisitionActionButtonsControl.xaml
    /// </summary>
    public partial class AcquisitionActionButtonsControl : ExtendedUserControl
    {
        #region Fields

        /// <summary>
        /// The default is Visible, so the snap button shows unless a parent sets this to Hidden or
        /// Collapsed.
        /// </summary>
        public static readonly DependencyProperty SnapVisibilityProperty =
            DependencyProperty.Register(
                "SnapVisibility",
                typeof(Visibility),
                typeof(AcquisitionActionButtonsControl),
                new FrameworkPropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Holds the view model that is currently subscribed to, so that the same instance can be
        /// detached on Unloaded or when Loaded runs again.
        /// </summary>
        private TransactedExperimentViewModel transactedExperimentViewModel;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="AcquisitionActionButtonsControl" /> class.
        /// </summary>
        public AcquisitionActionButtonsControl()
        {
            // Creates the named buttons; the Update methods that use them run only from Loaded or
            // later.
            this.InitializeComponent();
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///     SnapVisibilityProperty Property
        /// </summary>
        public Visibility SnapVisibility
        {
            get
            {
                return (Visibility)this.GetValue(SnapVisibilityProperty);
            }

            set
            {
                this.SetValue(SnapVisibilityProperty, value);
            }
        }

        #endregion

        #region Private Methods

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again after the control re-enters the visual tree, so the previous
            // subscription is removed first; otherwise the handler would be attached twice or stay
            // on an old view model.
            if (this.transactedExperimentViewModel != null)
            {
                this.transactedExperimentViewModel.PropertyChanged -= this.TransactedExperimentViewModel_PropertyChanged;
            }

            // DataContext is read only here, so a DataContext changed after loading takes effect
            // at the next Loaded; a DataContext of any other type leaves the field null and the
            // buttons untouched.
            this.transactedExperimentViewModel = this.DataContext as TransactedExperimentViewModel;
            if (this.transactedExperimentViewModel != null)
            {
                this.transactedExperimentViewModel.PropertyChanged += this.TransactedExperimentViewModel_PropertyChanged;

                // Brings all five buttons in line with the current flags, because no notification
                // fires for state that was already set before the subscription.
                this.UpdateAutofocusButton();
                this.UpdateAutoExposureButton();
                this.UpdateLiveButton();
                this.UpdateContinuousButton();
                this.UpdateSnapButton();
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (this.transactedExperimentViewModel != null)
            {
                // The field is kept, and removing a handler that is no longer attached does
                // nothing, so a later Loaded can safely detach again.
                this.transactedExperimentViewModel.PropertyChanged -= this.TransactedExperimentViewModel_PropertyChanged;
            }
        }

        private void TransactedExperimentViewModel_PropertyChanged(
            object sender, 
            System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (this.transactedExperimentViewModel == null)
            {
                return;
            }

            // Names are compared ordinally and case-sensitively, so they must match the view
            // model's property names exactly; any other property is ignored, and each match
            // returns because a notification carries a single name.
            if (e.PropertyName.Equals("IsAutofocusRunning", System.StringComparison.Ordinal))
            {
                this.UpdateAutofocusButton();
                return;
            }

            if (e.PropertyName.Equals("IsAutoExposureRunning", System.StringComparison.Ordinal))
            {
                this.UpdateAutoExposureButton();
                return;
            }

            if (e.PropertyName.Equals("IsLiveRunning", System.StringComparison.Ordinal))
            {
                this.UpdateLiveButton();
                return;
            }

            if (e.PropertyName.Equals("IsContinuousRunning", System.StringComparison.Ordinal))
            {
                this.UpdateContinuousButton();
                return;
            }

            if (e.PropertyName.Equals("IsSnapRunning", System.StringComparison.Ordinal))
            {
                this.UpdateSnapButton();
            }
        }

        /// <summary>
        /// Requires a non-null view model, which every caller checks first. Example:
        /// IsAutofocusRunning true gives IsStarted true and the command opened for "StopAutoFocus";
        /// false gives IsStarted false and "StartAutoFocus".
        /// </summary>
        private void UpdateAutofocusButton()
        {
            if (this.transactedExperimentViewModel.IsAutofocusRunning)
            {
                this.autoFocusButton.IsStarted = true;
                this.autoFocusButton.Command =
                    ApplicationCommandManager.Instance.OpenRoutedCommand("StopAutoFocus");
            }
            else
            {
                this.autoFocusButton.IsStarted = false;
                this.autoFocusButton.Command =
                    ApplicationCommandManager.Instance.OpenRoutedCommand("StartAutoFocus");
            }
        }

        private void UpdateAutoExposureButton()
        {
            if (this.transactedExperimentViewModel.IsAutoExposureRunning)
            {
                this.autoExposureButton.IsStarted = true;

                this.autoExposureButton.Command =
                    ApplicationCommandManager.Instance.OpenRoutedCommand("StopAutoExposure");
            }
            else
            {
                this.autoExposureButton.IsStarted = false;
                this.autoExposureButton.Command =
                    ApplicationCommandManager.Instance.OpenRoutedCommand("StartAutoExposure");
            }
        }

        private void UpdateLiveButton()
        {
            if (this.transactedExperimentViewModel.IsLiveRunning)
            {
                this.liveButton.IsStarted = true;
                this.liveButton.Command =
                    ApplicationCommandManager.Instance.OpenRoutedCommand("StopLive");
            }
            else
            {
                this.liveButton.IsStarted = false;
                this.liveButton.Command =
                    ApplicationCommandManager.Instance.OpenRoutedCommand("StartLive");
            }
        }

        private void UpdateContinuousButton()
        {
            if (this.transactedExperimentViewModel.IsContinuousRunning)
            {
                this.continuousButton.IsStarted = true;

                this.continuousButton.Command =
                    ApplicationCommandManager.Instance.OpenRoutedCommand("StopContinuous");
            }
            else
            {
                this.continuousButton.IsStarted = false;

                this.continuousButton.Command =
                    ApplicationCommandManager.Instance.OpenRoutedCommand("StartContinuous");
            }
        }

        /// <summary>
        /// The snap button is refreshed even while SnapVisibility hides it, so its state is already
        /// correct when it is shown again.
        /// </summary>
        private void UpdateSnapButton()
        {
            if (this.transactedExperimentViewModel.IsSnapRunning)
            {
                this.snapButton.IsStarted = true;

                this.snapButton.Command =
                    ApplicationCommandManager.Instance.OpenRoutedCommand("StopSnap");
            }
            else
            {
                this.snapButton.IsStarted = false;

                this.snapButton.Command =
                    ApplicationCommandManager.Instance.OpenRoutedCommand("StartSnap");
            }
        }

        #endregion
    }
}

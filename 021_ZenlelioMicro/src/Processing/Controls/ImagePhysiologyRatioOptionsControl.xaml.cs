/*
 * Code-behind for the ratio options panel. A colour button opens one shared channel-colour popup
 * bound to the clicked button's view model. Toggling the threshold checkbox waits for pending
 * bindings before running the recalculate button's command.
 */
using System.Windows;
using System.Windows.Controls;
using CyriTix.Controls;
using CyriTix.View;
using Zenlelio.Micro.Processing.ViewModels;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Controls
{
    /// <summary>
    /// Interaction logic for ImagePhysiologyRatioOptionsControl.xaml
    /// </summary>
    [SupportsAdvancedModeAttribute(false)]
    public partial class ImagePhysiologyRatioOptionsControl 
    {
        /// <summary>
        /// Static, so all instances share one popup, built on first click and only retargeted
        /// afterwards.
        /// </summary>
        private static ChannelColorPopup popup;

        public ImagePhysiologyRatioOptionsControl()
        {
            this.InitializeComponent();
            this.IsVisibleChanged += ImagePhysiologyRatioOptionsControl_IsVisibleChanged;
        }

        private void ImagePhysiologyRatioOptionsControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void ColorButton_Click(object sender, RoutedEventArgs e)
        {
            // Non-button senders, or a DataContext that is not a RatioOptionsViewModel, leave the
            // popup closed.
            Button button = sender as Button;
            if (button == null)
            {
                return;
            }

            RatioOptionsViewModel viewModel = button.DataContext as RatioOptionsViewModel;
            if (viewModel == null)
            {
                return;
            }

            // Modes, placement and the disabled weight are set once; the target and data below
            // change on every click.
            if (popup == null)
            {
                popup = new ChannelColorPopup();
                popup.ChannelColorModes = (ChannelColorModes.Monochrome | ChannelColorModes.Dye | ChannelColorModes.Palette);
                popup.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
                popup.IsWeightEnabled = false;
                popup.Closed += (s, args) =>
                {
                    popup.PlacementTarget = null;
                    popup.DataContext = null;
                };
            }
            popup.PlacementTarget = button;
            // With StaysOpen false, a click outside closes the popup.
            popup.StaysOpen = false;
            popup.DataContext = viewModel.DummyChannelSetting;
            popup.IsOpen = true;
            popup.Uid = "RatioControl_ColorChooser_PopupUid";
            popup.Focus();
        }

        /// <summary>
        /// The empty Background-priority Invoke returns only after queued higher-priority work such
        /// as binding updates has run, so the recalculate command sees the new threshold state.
        /// </summary>
        private void ThresholdCheckBox_CheckedChanged(object sender, RoutedEventArgs e)
        {
            //we need to process the fact that the _isRatioOptions`" + IsThresholdMode + "` binding may not have been properly executed yet
            //so we wait a bit here...
            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new System.Threading.ThreadStart(() => { }));

            this.recalculateRatioButton.Command.Execute(null);
        }
    }
}

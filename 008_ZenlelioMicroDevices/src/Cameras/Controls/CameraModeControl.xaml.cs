/*
 * Code-behind for a panel whose four labels sit in a wrap panel that raises Rearranged after every
 * arrange pass. The handler walks the labels in markup order and counts the visible ones. It
 * aligns the second and fourth visible label right and the others left, so visible labels pair up
 * left and right. WrapPanelNotifyRearranged supplies the event by raising it after the base
 * arrange has placed the children.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Cameras.Controls
{
    /// <summary>
    /// Interaction logic for CameraModeControl.xaml
    /// </summary>
    [SupportsAdvancedMode(true)]
    public partial class CameraModeControl : Zenlelio.Micro.CoreControls.ExtendedUserControl
    {
        public CameraModeControl()
        {
            InitializeComponent();
            this.wrapPanel.Rearranged += WrapPanel_Rearranged;
        }

        /// <summary>
        /// Each branch checks how many visible labels came before it. Example: with all four
        /// visible, LiveSpeed goes right, Resolution left and Binning right; with ColorMode hidden,
        /// LiveSpeed goes left, Resolution right and Binning left. ColorModeLabel's alignment is
        /// never changed here.
        /// </summary>
        void WrapPanel_Rearranged(object sender, RoutedEventArgs e)
        {
            int visibleLabels = 0;

            if (ColorModeLabel.IsVisible)
            {
                visibleLabels++;
            }

            if (LiveSpeedLabel.IsVisible)
            {
                if (visibleLabels == 1)
                {
                    LiveSpeedLabel.HorizontalAlignment = HorizontalAlignment.Right;
                }
                else
                {
                    LiveSpeedLabel.HorizontalAlignment = HorizontalAlignment.Left;
                }
                visibleLabels++;
            }

            if (ResolutionLabel.IsVisible)
            {
                if (visibleLabels == 1)
                {
                    ResolutionLabel.HorizontalAlignment = HorizontalAlignment.Right;
                }
                else
                {
                    ResolutionLabel.HorizontalAlignment = HorizontalAlignment.Left;
                }
                visibleLabels++;
            }

            if (BinningLabel.IsVisible)
            {
                // Binning is the only label that can be fourth, which is why it also checks for 3.
                if (visibleLabels == 1 || visibleLabels == 3)
                {
                    BinningLabel.HorizontalAlignment = HorizontalAlignment.Right;
                }
                else
                {
                    BinningLabel.HorizontalAlignment = HorizontalAlignment.Left;
                }
            }

        }

    }



    /// <summary>
    /// A wrap panel that raises an event when its UI elements are rearranged.
    /// This is workaround of the known WPF issue that UI Layout etc. is not available
    /// after the window arranging is complete.
    /// </summary>
    public class WrapPanelNotifyRearranged: WrapPanel
    {
        public static readonly RoutedEvent RearrangedEvent = EventManager.RegisterRoutedEvent(
            "Rearranged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WrapPanelNotifyRearranged));

        public event RoutedEventHandler Rearranged
        {
            add { this.AddHandler(RearrangedEvent, value); }
            remove { this.RemoveHandler(RearrangedEvent, value); }
        }

        /// <summary>
        /// Raising the event after base.ArrangeOverride means handlers run once the children are
        /// placed. A handler that changes layout properties can cause another arrange pass and so
        /// another event; the same visibility yields the same alignments.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // call the base class
            Size size = base.ArrangeOverride(finalSize);

            // fire the event
            this.RaiseRearrangedEvent();

            return size;
        }

        private void RaiseRearrangedEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(RearrangedEvent);
            this.RaiseEvent(newEventArgs);
        }
    }
}

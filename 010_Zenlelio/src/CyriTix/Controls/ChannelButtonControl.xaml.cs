/*
 * Shows a button for one channel that opens a ChannelColorPopup for choosing that channel's color
 * mode. OnChooseColor does nothing while IsColorChooserEnabled is false, and the control inherits
 * that value from an enclosing ChannelSelectorControl through the shared property. Otherwise it
 * builds a new popup each time, hands it the allowed modes, the weight switch and its own data
 * context, and opens it above the clicked element. The popup's binding to ColorMode then reads and
 * writes the mode on that shared data context.
 */
namespace CyriTix.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using CyriTix.View;

    /// <summary>
    /// A control for a color channel button.
    /// </summary>
    public partial class ChannelButtonControl : UserControl
    {
        /// <summary>
        /// Identifies the
        /// <see cref="ChannelButtonControl.IsColorChooserEnabled"/>
        /// dependency property.
        /// </summary>
        public static readonly DependencyProperty IsColorChooserEnabledProperty =
            ChannelSelectorControl.IsColorChooserEnabledProperty.AddOwner(
            typeof(ChannelButtonControl),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// Identifies the
        /// <see cref="ChannelButtonControl.ChannelColorModes"/> dependency
        /// property.
        /// </summary>
        public static readonly DependencyProperty ChannelColorModesProperty =
            DependencyProperty.Register(
                "ChannelColorModes",
                typeof(ChannelColorModes),
                typeof(ChannelButtonControl),
                new FrameworkPropertyMetadata(ChannelColorModes.All));

        /// <summary>
        /// Identifies the
        /// <see cref="ChannelButtonControl.IsWeightEnabled"/> dependency
        /// property.
        /// </summary>
        public static readonly DependencyProperty IsWeightEnabledProperty =
            DependencyProperty.Register(
                "IsWeightEnabled",
                typeof(bool),
                typeof(ChannelButtonControl),
                new UIPropertyMetadata(true));

        /// <summary>
        /// Initializes a new instance of the <see cref="ChannelButtonControl"/>
        /// class.
        /// </summary>
        public ChannelButtonControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the channel colors which can be selected.
        /// </summary>
        public ChannelColorModes ChannelColorModes
        {
            get
            {
                // Copied into each new popup, where it limits the selectable mode and drives its
                // coercion.
                return (ChannelColorModes)GetValue(ChannelColorModesProperty);
            }

            set
            {
                SetValue(ChannelColorModesProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the color chooser for
        /// the channel buttons is enabled.
        /// </summary>
        /// <value>
        /// A value of <c>true</c> indicates that the color chooser is enabled;
        /// otherwise the value is <c>false</c>.
        /// </value>
        public bool IsColorChooserEnabled
        {
            get
            {
                // The property is joined through AddOwner with inheritance, so unless it is set
                // locally this returns the value of the nearest ancestor that sets it, such as
                // ChannelSelectorControl.
                return (bool)GetValue(IsColorChooserEnabledProperty);
            }

            set
            {
                SetValue(IsColorChooserEnabledProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether setting the weighting is
        /// enabled for the channel.
        /// </summary>
        /// <value>
        /// A value of <c>true</c> indicates that the weighting is enabled;
        /// otherwise the value is <c>false</c>.
        /// </value>
        public bool IsWeightEnabled
        {
            get
            {
                // Copied into each new popup, which collapses its weight controls when this is
                // false.
                return (bool)GetValue(IsWeightEnabledProperty);
            }

            set
            {
                SetValue(IsWeightEnabledProperty, value);
            }
        }

        /// <summary>
        /// Handles ChooseColor events for the current color channel.
        /// </summary>
        /// <param name="sender">the instance to which the dependency
        /// property belongs.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnChooseColor(object sender, RoutedEventArgs e)
        {
            // When disabled, no popup is created at all.
            if (!this.IsColorChooserEnabled)
            {
                return;
            }

            // A new popup is created on every call and no reference to it is kept; because
            // StaysOpen is false, a click outside closes it. Focus is called only after the
            // initializer has set IsOpen.
            new ChannelColorPopup
            {
                // The initializer assigns ChannelColorModes before DataContext, so any coercion
                // set off when the data context arrives already uses this control's allowed set.
                ChannelColorModes = this.ChannelColorModes,
                PlacementTarget = sender as UIElement,
                Placement = PlacementMode.Top,
                VerticalOffset = 30,
                HorizontalOffset = 50,
                StaysOpen = false,
                DataContext = this.DataContext,
                IsWeightEnabled = this.IsWeightEnabled,
                IsOpen = true,
                Uid = "ChannelButton_Color_PopupUid",
            }.Focus();
        }
    }
}

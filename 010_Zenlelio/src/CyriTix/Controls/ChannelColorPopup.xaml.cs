/*
 * Shows a popup in which the color mode of one channel is chosen, with the settings page for that
 * mode displayed inside it. The constructor binds SelectedColorMode to ColorMode on the data
 * context. Every change of that value, whether it comes from the source or from coercion, runs
 * OnSelectedColorModeChanged, which swaps the page inside selectorControl. ChannelColorModes
 * limits the choice: CoerceSelectedColorMode pulls a disallowed mode back into the allowed set,
 * and a change of the allowed set runs that coercion again. Opening the popup, pressing a mouse
 * button and releasing a key push the current mode back to the binding source, and Escape, the
 * close button or a double click close the popup.
 */
namespace CyriTix.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using CyriTix.View;

    /// <summary>
    /// Popup for selecting a channel color.
    /// </summary>
    public partial class ChannelColorPopup : Popup
    {
        /// <summary>
        /// Identifies the
        /// <see cref="ChannelColorPopup.ChannelColorModes"/> dependency
        /// property.
        /// </summary>
        public static readonly DependencyProperty ChannelColorModesProperty = DependencyProperty.Register(
            "ChannelColorModes",
            typeof(ChannelColorModes),
            typeof(ChannelColorPopup),
            new FrameworkPropertyMetadata(ChannelColorModes.All, OnDependencyPropertyChanged));

        /// <summary>
        /// Identifies the
        /// <see cref="ChannelColorPopup.SelectedColorMode"/> dependency
        /// property.
        /// </summary>
        public static readonly DependencyProperty SelectedColorModeProperty =
            DependencyProperty.Register(
                "SelectedColorMode",
                typeof(ChannelColorModes),
                typeof(ChannelColorPopup),
                new FrameworkPropertyMetadata(ChannelColorModes.None, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnDependencyPropertyChanged, CoerceSelectedColorMode));

        /// <summary>
        /// Identifies the
        /// <see cref="ChannelColorPopup.IsWeightEnabled"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsWeightEnabledProperty =
            DependencyProperty.Register(
                "IsWeightEnabled",
                typeof(bool),
                typeof(ChannelColorPopup),
                new FrameworkPropertyMetadata(true, new PropertyChangedCallback(OnDependencyPropertyChanged)));

        /// <summary>
        /// Indicates whether the popup is used as standard color chooser.
        /// </summary>
        private bool usedAsStandardColorChooser;

        /// <summary>
        /// Initializes a new instance of the <see cref="ChannelColorPopup"/>
        /// class.
        /// </summary>
        public ChannelColorPopup()
        {
            // InitializeComponent must run first so that selectorControl, noColorBorder and
            // weightStackPanel exist before the binding below can fire change callbacks that use
            // them.
            InitializeComponent();

            // Set a binding path for the SelectedColorMode dependency property.
            Binding binding = new Binding("ColorMode");
            // The binding names no source of its own, so it reads ColorMode from the DataContext
            // the creator assigns. The property's metadata binds two-way by default, so this
            // binding's Default mode acts as two-way and a mode picked in the popup flows back to
            // ColorMode.
            SetBinding(SelectedColorModeProperty, binding);
        }

        /// <summary>
        /// Gets or sets the channel colors which can be selected.
        /// </summary>
        public ChannelColorModes ChannelColorModes
        {
            get
            {
                return (ChannelColorModes)GetValue(ChannelColorModesProperty);
            }

            set
            {
                // Setting this runs the coercion of SelectedColorMode again through
                // OnDependencyPropertyChanged, so a mode outside the new set is replaced at once.
                SetValue(ChannelColorModesProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the selected color mode.
        /// </summary>
        public ChannelColorModes SelectedColorMode
        {
            get
            {
                return (ChannelColorModes)GetValue(SelectedColorModeProperty);
            }

            set
            {
                // The value passes through CoerceSelectedColorMode first, so reading it back can
                // give a different mode than the one that was set.
                SetValue(SelectedColorModeProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether setting the weighting is
        /// enabled for the channel.
        /// </summary>
        public bool IsWeightEnabled
        {
            get
            {
                return (bool)GetValue(IsWeightEnabledProperty);
            }

            set
            {
                // Changing this shows or collapses weightStackPanel through
                // OnDependencyPropertyChanged.
                SetValue(IsWeightEnabledProperty, value);
            }
        }

        /// <summary>
        /// Handles changes to the dependency property
        /// <see cref="ChannelColorPopup.SelectedColorMode"/>.
        /// </summary>
        protected virtual void OnSelectedColorModeChanged()
        {
            // This is the effective value, already coerced into the allowed set.
            ChannelColorModes channelColorMode = this.SelectedColorMode;

            // The DataContext of the old page is cleared before the page is replaced, which
            // detaches its bindings from the channel data. A page that stays because no case below
            // matches is left without data as well.
            FrameworkElement frameworkElement = this.selectorControl.Content as FrameworkElement;
            if (frameworkElement != null)
            {
                frameworkElement.DataContext = null;
            }

            // Margin and border are reset first so each mode starts from the same layout; only
            // Palette and Original change them again below.
            this.selectorControl.Margin = new Thickness(0.0);
            noColorBorder.Visibility = Visibility.Hidden;

            switch (channelColorMode)
            {
                case ChannelColorModes.Default:
                    {
                        // Which page a Default mode gets depends on usedAsStandardColorChooser;
                        // while it is false, DefaultChannelColorPage is shown.
                        if (this.usedAsStandardColorChooser)
                        {
                            this.selectorControl.Content = new StandardChannelColorPage();
                        }
                        else
                        {
                            this.selectorControl.Content = new DefaultChannelColorPage();
                        }
                    }
                    break;
                case ChannelColorModes.Palette:
                    {
                        this.selectorControl.Content = new PaletteSelectorPage();
                        // Shifts the palette page 22 units upward; the reset above removes this
                        // offset when another mode is chosen.
                        this.selectorControl.Margin = new Thickness(0.0, -22.0, 0.0, 0.0);
                    }
                    break;
                case ChannelColorModes.Custom:
                    {
                        this.selectorControl.Content = new CustomChannelColorPage();
                    }

                    break;

                case ChannelColorModes.Original:
                    {
                        this.selectorControl.Content = new OriginalColorInfoPage();
                        // Original is the only mode that shows noColorBorder.
                        noColorBorder.Visibility = Visibility.Visible;
                    }

                    break;

                case ChannelColorModes.Depth:
                    {
                        // The depth page is looked up in resources instead of being created, and
                        // FindResource throws if no resource has this key.
                        this.selectorControl.Content = this.FindResource("DepthInfoPage");
                    }

                    break;
                // Any other value, such as None, leaves the current page in place.
                default:
                    break;
            }
        }

        /// <summary>
        /// Raises the <see cref="Popup.Opened"/> event.
        /// </summary>
        /// <param name="e">An <see cref="EventArgs"/> that contains the event
        /// data.</param>
        protected override void OnOpened(System.EventArgs e)
        {
            // After the base call raises Opened, the mode the popup starts with, possibly coerced,
            // is written back to the binding source.
            base.OnOpened(e);
            this.UpdateSourceColorMode();
        }

        /// <summary>
        /// Provides class handling for the PreviewMouseDown routed event that
        /// occurs when the left mouse button is pressed while the mouse
        /// pointer is over this control.
        /// </summary>
        /// <param name="e">The mouse button event data.</param>
        protected override void OnPreviewMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            // Every mouse press inside the popup pushes the current mode to the source before the
            // press is handled further.
            base.OnPreviewMouseDown(e);
            this.UpdateSourceColorMode();
        }

        /// <summary>
        /// Handles changes to any dependency property.
        /// </summary>
        /// <param name="sender">the instance to which the dependency
        /// property belongs.</param>
        /// <param name="e">Event arguments that hold information about the
        /// property and its change.</param>
        private static void OnDependencyPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // One static callback serves all three properties and decides what to do from
            // e.Property.
            var popup = (ChannelColorPopup)sender;
            if (e.Property == ChannelColorPopup.ChannelColorModesProperty)
            {
                // Coercing again may change SelectedColorMode. That change returns to this method
                // through the next branch, which swaps the page.
                popup.CoerceValue(ChannelColorPopup.SelectedColorModeProperty);
            }
            else if (e.Property == ChannelColorPopup.SelectedColorModeProperty)
            {
                popup.OnSelectedColorModeChanged();
            }
            else if (e.Property == ChannelColorPopup.IsWeightEnabledProperty)
            {
                // Collapsed rather than Hidden, so the weight controls also give up their layout
                // space.
                popup.weightStackPanel.Visibility = popup.IsWeightEnabled ?
                    Visibility.Visible :
                    Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Coerces the
        /// <see cref="ChannelColorPopup.SelectedColorMode"/> property.
        /// </summary>
        /// <param name="d">the instance to which the dependency
        /// property belongs.</param>
        /// <param name="baseValue">Value that should be coerced.</param>
        /// <returns>the coerced value</returns>
        private static object CoerceSelectedColorMode(DependencyObject d, object baseValue)
        {
            ChannelColorPopup popup = (ChannelColorPopup)d;
            ChannelColorModes channelColorMode = (ChannelColorModes)baseValue;
            ChannelColorModes allowedChannelColorModes = popup.ChannelColorModes;
            // An allowed set of None means no restriction, and the value is kept as given.
            if (allowedChannelColorModes != ChannelColorModes.None)
            {
                // Only a mode that shares no flag with the allowed set is replaced; a value that
                // overlaps the set passes unchanged.
                if ((channelColorMode & allowedChannelColorModes) == ChannelColorModes.None)
                {
                    // Default is the fallback when it is allowed; otherwise the lowest set flag of
                    // the allowed set is used.
                    if ((ChannelColorModes.Default & allowedChannelColorModes) == ChannelColorModes.None)
                    {
                        int channelColorFlags = (int)allowedChannelColorModes;
                        // The loop has no end condition and stops at the first set bit. It always
                        // finds one, because the allowed set is not None here and the shift walks
                        // through all 32 bits. Example: an allowed set with integer value 12 is
                        // tested with 1, then 2, then 4, and the result is the mode whose value is
                        // 4.
                        for (int flag = 1; ; flag <<= 1)
                        {
                            if ((channelColorFlags & flag) != 0)
                            {
                                channelColorMode = (ChannelColorModes)flag;
                                break;
                            }
                        }
                    }
                    else
                    {
                        channelColorMode = ChannelColorModes.Default;
                    }
                }
            }

            // The enum is returned boxed, as the coercion callback signature requires.
            return channelColorMode;
        }

        /// <summary>
        /// Handles KeyUp events for the current color channel.
        /// </summary>
        /// <param name="sender">the instance to which the dependency
        /// property belongs.</param>
        /// <param name="e">The <see cref="System.Windows.Input.KeyEventArgs"/> instance containing the event data.</param>
        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            // Any key release first pushes the current mode to the source, so a mode changed with
            // the keyboard reaches ColorMode.
            this.UpdateSourceColorMode();

            if (e.Key == Key.Escape)
            {
                this.IsOpen = false;
                // Marking Escape handled keeps the key from travelling on once the popup has
                // closed.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Handles click events of the close button.
        /// </summary>
        /// <param name="sender">the instance to which the dependency
        /// property belongs.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnCloseButtonClick(object sender, RoutedEventArgs e)
        {
            this.IsOpen = false;
            e.Handled = true;
        }

        /// <summary>
        /// Handles DoubleClick events for the current color channel.
        /// </summary>
        /// <param name="sender">the instance to which the dependency
        /// property belongs.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void OnDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only the second click of a double click closes the popup; single clicks pass on
            // unhandled, so the pages inside still receive them.
            if (e.ClickCount == 2)
            {
                this.IsOpen = false;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Updates the source color mode if necessary.
        /// </summary>
        /// <remarks>
        /// The current value of
        /// <see cref="ChannelColorPopup.SelectedColorMode"/> is set to
        /// the binding source if binding mode is TwoWay or Default.
        /// </remarks>
        private void UpdateSourceColorMode()
        {
            // Without a binding there is no source to update, and nothing happens.
            BindingExpression expression = this.GetBindingExpression(ChannelColorPopup.SelectedColorModeProperty);
            if (expression != null)
            {
                Binding binding = expression.ParentBinding;
                // Default is included because this property binds two-way by default, which the
                // binding made in the constructor relies on; OneWay and OneTime bindings are left
                // alone.
                if (binding.Mode == BindingMode.TwoWay || binding.Mode == BindingMode.Default)
                {
                    // Reassigning the current value goes through SetValue, which hands the value
                    // to the source of a two-way binding, so a mode that coercion changed reaches
                    // ColorMode.
                    this.SelectedColorMode = this.SelectedColorMode;
                }
            }
        }
    }
}

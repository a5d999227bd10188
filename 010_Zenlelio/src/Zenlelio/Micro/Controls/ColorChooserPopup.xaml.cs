/*
 * Shows the color chooser control inside a popup and exposes two dependency properties: the chosen
 * Color, and whether a "None" choice is offered. When the popup opens, it sets the inner control's
 * none toggle from those two values. The close button, or a double click on the color square,
 * closes it again by setting IsOpen to false.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Interaction logic for the ColorChooserPopup.xaml By default this control displays the ColorChooserControl wrapped in a popup.
    /// </summary>
    public partial class ColorChooserPopup
    {
        #region DependencyProperty(s)

        /// <summary>
        /// Defaults to white. Because it binds two-way by default, a binding on Color writes the
        /// user's choice back to its source without stating Mode=TwoWay, and a change triggers a
        /// new render.
        /// </summary>
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof (Color), typeof (ColorChooserPopup), new FrameworkPropertyMetadata(Colors.White, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// HasNoneOption Dependency Property
        /// </summary>
        public static readonly DependencyProperty HasNoneOptionProperty = DependencyProperty.Register("HasNoneOption", typeof (bool), typeof (ColorChooserPopup), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));

        #endregion

        #region Constructor(s) and Destructore

        /// <summary>
        /// Default constructor
        /// </summary>
        public ColorChooserPopup() {
            InitializeComponent();
        }

        #endregion

        #region Instance Properties and Indexers

        /// <summary>
        /// Gets or sets the Color property. This dependency property indicates which color is selected.
        /// </summary>
        public Color Color {
            get {
                return (Color) GetValue(ColorProperty);
            }

            set {
                SetValue(ColorProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets whether the "None" option should be enabled or not.
        /// </summary>
        public bool HasNoneOption {
            get {
                return (bool) GetValue(HasNoneOptionProperty);
            }

            set {
                SetValue(HasNoneOptionProperty, value);
            }
        }

        #endregion

        #region Instance Methods

        /// <summary>
        /// Updates the "none" option when the popup is opened.
        /// </summary>
        /// <param name="e">return parameter</param>
        protected override void OnOpened(EventArgs e) {
            base.OnOpened(e);
            // Transparent stands for "none" here. With HasNoneOption true and Color equal to
            // Colors.Transparent the toggle is checked; in every other case it is cleared, so a
            // state from an earlier opening never remains.
            colorChooserControl.none.IsChecked = HasNoneOption && Color == Colors.Transparent;
        }

        #endregion

        #region Event handler

        /// <summary>
        /// Closes the popup when the x button is clicked
        /// </summary>
        private void OnCloseButtonClick(object sender, RoutedEventArgs e) {
            IsOpen = false;
            // Marking the click handled keeps it from bubbling up to parent elements.
            e.Handled = true;
        }

        /// <summary>
        /// Closes the popup when the color square is double clicked
        /// </summary>
        private void OnDoubleClick(object sender, MouseButtonEventArgs e) {
            // Only the second click of a double click closes the popup; single clicks are left
            // unhandled and keep routing.
            if (e.ClickCount == 2) {
                IsOpen = false;
                e.Handled = true;
            }
        }

        #endregion
    }
}

/*
 * Defines a combo box that acts as a popup button. Opening its drop-down runs a bound command with
 * its parameter whenever the command allows it. The other dependency properties hold the icon,
 * image, extra content and toggle-button styling values for the XAML part of this partial class.
 * None of these styling properties has a change callback in this code, so setting them only stores
 * the value.
 */
using System.Windows.Threading;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using Zenlelio.Micro.Utilities;
using System.Windows.Controls.Primitives;

namespace Zenlelio.Micro.Controls
{
    public partial class ZisPopupColorButtonControl : ComboBox
    {
        public static readonly DependencyProperty IconBoxProperty =	DependencyProperty.Register("IconBox", typeof(object), typeof(ZisPopupColorButtonControl));

        public static readonly DependencyProperty AdditionalContentPlacementProperty =
            DependencyProperty.Register("AdditionalContentPlacement", typeof(Dock), typeof(ZisPopupColorButtonControl), new PropertyMetadata(Dock.Right));

        public static readonly DependencyProperty ToggleButtonHighlightBorderBrushProperty =
            DependencyProperty.Register("ToggleButtonHighlightBorderBrush", typeof(Brush), typeof(ZisPopupColorButtonControl), new UIPropertyMetadata(Brushes.Orange));

        public static readonly DependencyProperty PopupColorButtonImageSourceProperty =
            DependencyProperty.Register("PopupColorButtonImageSource", typeof(ImageSource), typeof(ZisPopupColorButtonControl));

        /// <summary>
        /// ShowToggleButton is a Visibility rather than a bool and defaults to Collapsed;
        /// ToggleButtonOpacity below defaults to 0.7, and the highlight border brush above defaults
        /// to orange.
        /// </summary>
        public static readonly DependencyProperty ShowToggleButtonProperty = DependencyProperty.Register("ShowToggleButton", typeof(Visibility), typeof(ZisPopupColorButtonControl), new UIPropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty ToggleButtonOpacityProperty =
            DependencyProperty.Register("ToggleButtonOpacity", typeof(double), typeof(ZisPopupColorButtonControl), new UIPropertyMetadata(0.7));

        public ZisPopupColorButtonControl()
        {
            InitializeComponent();
        }

        #region properties

        /// <summary>
        /// Typed as object, so IconBox can hold either an element or plain data.
        /// </summary>
        public object IconBox
        {
            get { return GetValue(IconBoxProperty); }
            set { SetValue(IconBoxProperty, value); }
        }

        public Dock AdditionalContentPlacement
        {
            get { return (Dock)GetValue(AdditionalContentPlacementProperty); }
            set { SetValue(AdditionalContentPlacementProperty, value); }
        }

        public Brush ToggleButtonHighlightBorderBrush
        {
            get { return (Brush)GetValue(ToggleButtonHighlightBorderBrushProperty); }
            set { SetValue(ToggleButtonHighlightBorderBrushProperty, value); }
        }

        public ImageSource PopupColorButtonImageSource
        {
            get { return (ImageSource)GetValue(PopupColorButtonImageSourceProperty); }
            set { SetValue(PopupColorButtonImageSourceProperty, value); }
        }

        public Visibility ShowToggleButton
        {
            get { return (Visibility)GetValue(ShowToggleButtonProperty); }
            set { SetValue(ShowToggleButtonProperty, value); }
        }

        public double ToggleButtonOpacity
        {
            get { return (double)GetValue(ToggleButtonOpacityProperty); }
            set { SetValue(ToggleButtonOpacityProperty, value); }
        }
        #endregion

        #region command

        /// <summary>
        /// Command and CommandParameter are read together in OnDropDownOpened; when no Command is
        /// set, opening the drop-down executes nothing.
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(ZisPopupColorButtonControl));

        public ICommand Command
        {
            get	{ return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(ZisPopupColorButtonControl));

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public static readonly DependencyProperty AdditionalContentProperty = DependencyProperty.Register("AdditionalContent", typeof(object), typeof(ZisPopupColorButtonControl));

        public object AdditionalContent
        {
            get { return GetValue(AdditionalContentProperty); }
            set { SetValue(AdditionalContentProperty, value); }
        }

        /// <summary>
        /// Runs each time the drop-down opens. CanExecute is called with CommandParameter first,
        /// and Execute runs with the same parameter only when CanExecute returns true, so a command
        /// that is disabled at that moment is skipped without error.
        /// </summary>
        protected override void OnDropDownOpened(EventArgs e)
        {
            if (this.Command != null && this.Command.CanExecute(this.CommandParameter))
            {
                this.Command.Execute(this.CommandParameter);
            }
        }
        #endregion
        protected void OnSizeChanged(object sender, RoutedEventArgs e)
        {
        }

        public void OnBtnClick(object sender, RoutedEventArgs e)
        {
        }

    }
}

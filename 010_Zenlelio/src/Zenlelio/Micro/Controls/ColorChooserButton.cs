/*
 * A button that holds a colour and, when clicked, opens the chooser popup named PART_Popup from
 * its template above itself. Opening records which element had keyboard focus and moves focus into
 * the chooser. Pressing Escape in the popup closes it and returns focus to that element. Every
 * change of Color, whether from the popup, from code or from a binding, raises the bubbling
 * ColorChanged routed event with the old and new colours.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Resources;


namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Of these parts, only PART_Popup is looked up below, and it is used only if it is a
    /// ColorChooserPopup.
    /// </summary>
    [TemplatePart(Name = "PART_Popup", Type = typeof(Popup))]
    [TemplatePart(Name = "PART_FocusRectangleDark", Type = typeof(System.Windows.Shapes.Rectangle))]
    [TemplatePart(Name = "PART_FocusRectangleBright", Type = typeof(System.Windows.Shapes.Rectangle))]
    public class ColorChooserButton : Button
    {
        public static readonly DependencyProperty ColorProperty;
         
        public static readonly DependencyProperty HasNoneOptionProperty;

        public static readonly RoutedEvent ColorChangedEvent;

        /// <summary>
        /// The element that had keyboard focus when the popup last opened, restored on Escape; it
        /// is null when that element was not a FrameworkElement.
        /// </summary>
        private FrameworkElement focusElement;

        static ColorChooserButton()
        {
            ColorProperty = DependencyProperty.Register("Color", typeof(System.Windows.Media.Color), typeof(ColorChooserButton), new FrameworkPropertyMetadata(System.Windows.Media.Colors.White, (FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault), OnColorChanged));
            HasNoneOptionProperty = DependencyProperty.Register("HasNoneOption", typeof(bool), typeof(ColorChooserButton), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));

            ColorChangedEvent = EventManager.RegisterRoutedEvent( "ColorChanged", RoutingStrategy.Bubble, typeof( RoutedPropertyChangedEventHandler<System.Windows.Media.Color> ), typeof( ColorChooserButton ) );

            // Makes the control look up its default style by its own type rather than using the
            // Button style, so the template supplying PART_Popup must come from a style keyed to
            // ColorChooserButton.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorChooserButton), new FrameworkPropertyMetadata(typeof(ColorChooserButton)));
        }

        public ColorChooserButton()
        {
            this.Click += OnClick;
        }

        public event RoutedPropertyChangedEventHandler<System.Windows.Media.Color> ColorChanged
        {
            add { AddHandler( ColorChangedEvent, value ); }
            remove { RemoveHandler( ColorChangedEvent, value ); }
        }

        [Bindable(true)]
        public System.Windows.Media.Color Color
        {
            get { return (System.Windows.Media.Color)GetValue( ColorProperty ); }
            set { SetValue( ColorProperty, value ); }
        }

        [Bindable(true)]
        public bool HasNoneOption
        {
            get { return (bool)GetValue( HasNoneOptionProperty ); }
            set { SetValue( HasNoneOptionProperty, value ); }
        }

        /// <summary>
        /// WPF calls this only when the stored value actually changes, so setting the same colour
        /// again raises no event.
        /// </summary>
        private static void OnColorChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ColorChooserButton button = (ColorChooserButton)sender;
            RoutedPropertyChangedEventArgs<System.Windows.Media.Color> args = new RoutedPropertyChangedEventArgs<System.Windows.Media.Color>( (System.Windows.Media.Color)e.OldValue, (System.Windows.Media.Color)e.NewValue, ColorChangedEvent );
            button.RaiseEvent( args );
        }

        private void OnClick(object sender, RoutedEventArgs e)
        {
            if (Template != null)
            {
                // Yields null when the template has no part of that name or the part is not a
                // ColorChooserPopup; the click then opens nothing but is still handled.
                ColorChooserPopup popup = Template.FindName("PART_Popup", this) as ColorChooserPopup;
                if (popup != null)
                {
                    popup.PlacementTarget = sender as UIElement;
                    popup.Placement = PlacementMode.Top;
                    popup.VerticalOffset = 30;
                    popup.HorizontalOffset = 50;
                    // With StaysOpen false, a click outside closes the popup without taking the
                    // Escape path, so focus is not restored in that case.
                    popup.StaysOpen = false;
                    popup.IsOpen = true;

                    // Captured before focus moves into the popup; swapping these two steps would
                    // record the chooser's own radio button.
                    focusElement = Keyboard.FocusedElement as FrameworkElement;

                    popup.colorChooserControl.color.Focus();

                    popup.KeyDown -= OnPopupKeyDown;
                    popup.KeyDown += OnPopupKeyDown;
                }
            }

            // Handled even when no popup opened, so Click never bubbles past this button.
            e.Handled = true;
        }

        private void OnPopupKeyDown(object sender, KeyEventArgs e)
        {
            // Only Escape is acted on; other keys pass through unhandled.
            if (e.Key == Key.Escape)
            {
                ColorChooserPopup popup = sender as ColorChooserPopup;
                if (popup != null)
                {
                    popup.IsOpen = false;

                    if (focusElement != null)
                    {
                        focusElement.Focus();
                    }
                    e.Handled = true;
                }
            }
        }
    }
}

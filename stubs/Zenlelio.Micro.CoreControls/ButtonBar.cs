// Stand-in for ButtonBar of the absent control library Zenlelio.Micro.CoreControls: a horizontal bar of buttons, each with an optional colour mark.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Zenlelio.Micro.CoreControls
{
    /// <summary>
    /// An ItemsControl that lays its buttons out in a row. ColorMark and IsContentColored are
    /// attached to the buttons: the mark colour, and whether the button's text takes that colour.
    /// </summary>
    public class ButtonBar : ItemsControl
    {
        public static readonly DependencyProperty ColorMarkProperty =
            DependencyProperty.RegisterAttached("ColorMark", typeof(Color), typeof(ButtonBar),
                new PropertyMetadata(Colors.Transparent, OnColorMarkChanged));

        public static readonly DependencyProperty IsContentColoredProperty =
            DependencyProperty.RegisterAttached("IsContentColored", typeof(bool), typeof(ButtonBar),
                new PropertyMetadata(false, OnColorMarkChanged));

        static ButtonBar()
        {
            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            ItemsPanelProperty.OverrideMetadata(typeof(ButtonBar), new FrameworkPropertyMetadata(new ItemsPanelTemplate(panel)));
        }

        public static Color GetColorMark(DependencyObject element)
        {
            return (Color)element.GetValue(ColorMarkProperty);
        }

        public static void SetColorMark(DependencyObject element, Color value)
        {
            element.SetValue(ColorMarkProperty, value);
        }

        public static bool GetIsContentColored(DependencyObject element)
        {
            return (bool)element.GetValue(IsContentColoredProperty);
        }

        public static void SetIsContentColored(DependencyObject element, bool value)
        {
            element.SetValue(IsContentColoredProperty, value);
        }

        /// <summary>
        /// The mark shows as the control's border; with IsContentColored the text takes the colour.
        /// </summary>
        private static void OnColorMarkChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Control control = d as Control;
            if (control == null)
            {
                return;
            }

            SolidColorBrush brush = new SolidColorBrush(GetColorMark(control));
            control.BorderBrush = brush;
            if (GetIsContentColored(control))
            {
                control.Foreground = brush;
            }
            else
            {
                control.ClearValue(Control.ForegroundProperty);
            }
        }
    }
}

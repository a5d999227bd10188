// Stand-in for SpinTextBox of the absent control library Zenlelio.Micro.CoreControls: a text box for a number that the arrow keys step up and down.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Zenlelio.Micro.CoreControls
{
    /// <summary>
    /// A TextBox that holds a number (Value) between Minimum and Maximum. The text shows the value;
    /// a number typed in becomes the value when the box loses focus or Enter is pressed; Up and
    /// Down step the value by SmallChange and raise Increased or Decreased.
    /// </summary>
    public class SpinTextBox : TextBox
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(SpinTextBox),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(double), typeof(SpinTextBox),
                new PropertyMetadata(double.MinValue, OnRangeChanged));

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(double), typeof(SpinTextBox),
                new PropertyMetadata(double.MaxValue, OnRangeChanged));

        public static readonly DependencyProperty SmallChangeProperty =
            DependencyProperty.Register("SmallChange", typeof(double), typeof(SpinTextBox), new PropertyMetadata(1.0));

        public static readonly RoutedEvent ValueChangedEvent =
            EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble,
                typeof(RoutedPropertyChangedEventHandler<double>), typeof(SpinTextBox));

        public static readonly RoutedEvent IncreasedEvent =
            EventManager.RegisterRoutedEvent("Increased", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SpinTextBox));

        public static readonly RoutedEvent DecreasedEvent =
            EventManager.RegisterRoutedEvent("Decreased", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SpinTextBox));

        public SpinTextBox()
        {
            Text = Value.ToString(CultureInfo.CurrentCulture);
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public double SmallChange
        {
            get { return (double)GetValue(SmallChangeProperty); }
            set { SetValue(SmallChangeProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<double> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        public event RoutedEventHandler Increased
        {
            add { AddHandler(IncreasedEvent, value); }
            remove { RemoveHandler(IncreasedEvent, value); }
        }

        public event RoutedEventHandler Decreased
        {
            add { AddHandler(DecreasedEvent, value); }
            remove { RemoveHandler(DecreasedEvent, value); }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                Value += SmallChange;
                RaiseEvent(new RoutedEventArgs(IncreasedEvent, this));
                e.Handled = true;
            }
            else if (e.Key == Key.Down)
            {
                Value -= SmallChange;
                RaiseEvent(new RoutedEventArgs(DecreasedEvent, this));
                e.Handled = true;
            }
            else if (e.Key == Key.Enter)
            {
                TakeText();
            }

            base.OnPreviewKeyDown(e);
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            TakeText();
            base.OnLostKeyboardFocus(e);
        }

        /// <summary>
        /// A number in the text becomes the value; other text is replaced by the value again.
        /// </summary>
        private void TakeText()
        {
            double number;
            if (double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out number))
            {
                Value = number;
            }

            Text = Value.ToString(CultureInfo.CurrentCulture);
        }

        private static object CoerceValue(DependencyObject d, object baseValue)
        {
            SpinTextBox box = (SpinTextBox)d;
            double value = (double)baseValue;
            return Math.Max(box.Minimum, Math.Min(box.Maximum, value));
        }

        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SpinTextBox box = (SpinTextBox)d;
            box.Text = ((double)e.NewValue).ToString(CultureInfo.CurrentCulture);
            box.RaiseEvent(new RoutedPropertyChangedEventArgs<double>((double)e.OldValue, (double)e.NewValue, ValueChangedEvent));
        }
    }
}

/*
 * Watches one property of another object by binding its own Value one-way to that property.
 * ValueChanged is raised whenever the bound value changes, and the event's sender is the helper,
 * not the watched object.
 */
using System;
using System.Windows;

namespace Zenlelio.Micro.Controls.Util
{
    internal class DependencyPropertyChangedHelper<T> : DependencyObject
    {

        public static readonly DependencyProperty ValueProperty =
         DependencyProperty.Register("Value", typeof(T), typeof(DependencyPropertyChangedHelper<T>),
          new UIPropertyMetadata(new PropertyChangedCallback(MyValueChanged)));
        public event EventHandler ValueChanged;
        public T Value
        {
            get
            {
                return (T)GetValue(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);
            }
        }
        private static void MyValueChanged(DependencyObject d,
         DependencyPropertyChangedEventArgs e)
        {
            // This runs only when Value actually changes, and the binding is attached in the
            // constructor before any handler can subscribe.
            if (((DependencyPropertyChangedHelper<T>)d).ValueChanged != null)
            {
                ((DependencyPropertyChangedHelper<T>)d).ValueChanged(d, new EventArgs());
            }
        }

        public DependencyPropertyChangedHelper(DependencyObject d, String propName)
        {
            // propName is a binding path resolved against d, so it may also name a nested
            // property.
            var b = new System.Windows.Data.Binding(propName);
            b.Source = d;
            b.Mode = System.Windows.Data.BindingMode.OneWay;
            System.Windows.Data.BindingOperations.SetBinding(this, ValueProperty, b);

        }
    }
}

// Stand-in for WindowButtonsControl of the absent control library Zenlelio.Micro.CoreControls: the OK, Cancel and Apply buttons of a dialog.
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.CoreControls
{
    /// <summary>
    /// A row of OK, Cancel and Apply buttons; each raises its routed event when clicked. A button
    /// shows only when its event has a handler set in the markup or code.
    /// </summary>
    public class WindowButtonsControl : ContentControl
    {
        public static readonly RoutedEvent OKEvent =
            EventManager.RegisterRoutedEvent("OK", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WindowButtonsControl));

        public static readonly RoutedEvent CancelEvent =
            EventManager.RegisterRoutedEvent("Cancel", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WindowButtonsControl));

        public static readonly RoutedEvent ApplyEvent =
            EventManager.RegisterRoutedEvent("Apply", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WindowButtonsControl));

        private readonly Button okButton;
        private readonly Button cancelButton;
        private readonly Button applyButton;

        public WindowButtonsControl()
        {
            okButton = CreateButton("OK", OKEvent);
            okButton.IsDefault = true;
            cancelButton = CreateButton("Cancel", CancelEvent);
            cancelButton.IsCancel = true;
            applyButton = CreateButton("Apply", ApplyEvent);

            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            panel.Children.Add(okButton);
            panel.Children.Add(cancelButton);
            panel.Children.Add(applyButton);
            Content = panel;
        }

        public event RoutedEventHandler OK
        {
            add { AddHandler(OKEvent, value); okButton.Visibility = Visibility.Visible; }
            remove { RemoveHandler(OKEvent, value); }
        }

        public event RoutedEventHandler Cancel
        {
            add { AddHandler(CancelEvent, value); cancelButton.Visibility = Visibility.Visible; }
            remove { RemoveHandler(CancelEvent, value); }
        }

        public event RoutedEventHandler Apply
        {
            add { AddHandler(ApplyEvent, value); applyButton.Visibility = Visibility.Visible; }
            remove { RemoveHandler(ApplyEvent, value); }
        }

        private Button CreateButton(string text, RoutedEvent routedEvent)
        {
            Button button = new Button { Content = text, MinWidth = 75, Margin = new Thickness(4), Visibility = Visibility.Collapsed };
            button.Click += (sender, e) => RaiseEvent(new RoutedEventArgs(routedEvent, this));
            return button;
        }
    }
}

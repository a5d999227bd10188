// Stand-in for Dialogs of the absent control library Zenlelio.Micro.CoreControls: a small prompt window that asks for a string.
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.CoreControls
{
    public static class Dialogs
    {
        /// <summary>
        /// Asks the user for a string: typed into a text box, or picked from <paramref name="choices"/>
        /// when they are given. Returns the answer, or null when the user cancels.
        /// </summary>
        public static string ShowStringPrompt(Window owner, string title, string message, string defaultValue = null, string[] choices = null)
        {
            var panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) });

            Control input;
            if (choices != null && choices.Length > 0)
            {
                var comboBox = new ComboBox { ItemsSource = choices, SelectedItem = defaultValue };
                if (comboBox.SelectedIndex < 0)
                {
                    comboBox.SelectedIndex = 0;
                }

                input = comboBox;
            }
            else
            {
                input = new TextBox { Text = defaultValue ?? string.Empty };
            }

            panel.Children.Add(input);

            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 10, 0, 0) };
            var ok = new Button { Content = "OK", IsDefault = true, MinWidth = 75, Margin = new Thickness(0, 0, 8, 0) };
            var cancel = new Button { Content = "Cancel", IsCancel = true, MinWidth = 75 };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            panel.Children.Add(buttons);

            var window = new Window
            {
                Title = title,
                Content = panel,
                SizeToContent = SizeToContent.WidthAndHeight,
                MinWidth = 300,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen,
                Owner = owner
            };
            ok.Click += (sender, e) => window.DialogResult = true;
            window.Loaded += (sender, e) => input.Focus();

            if (window.ShowDialog() != true)
            {
                return null;
            }

            var box = input as ComboBox;
            return box != null ? box.SelectedItem as string : ((TextBox)input).Text;
        }
    }
}

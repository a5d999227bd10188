/*
 * Code-behind for a window style resource dictionary, whose handlers give template elements close,
 * minimize, maximize/restore and drag behaviour. Each handler finds the window through the
 * sender's TemplatedParent. It therefore works only for elements placed directly in a Window's
 * control template. It does nothing when the sender is not a FrameworkElement or its templated
 * parent is not a Window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Zenlelio.Micro.Resources.Themes
{
    public partial class ZisWindowStyle : ResourceDictionary
    {
        public ZisWindowStyle()
        {
            InitializeComponent();
        }

        private void CloseWindow(object sender, RoutedEventArgs e)
        {
            FrameworkElement senderButton = sender as FrameworkElement;

            if (senderButton == null || senderButton.TemplatedParent == null)
                return;

            Window currentWindow = senderButton.TemplatedParent as Window;
            if (currentWindow == null)
                return;

            currentWindow.Close();
        }

        private void MinimizeWindow(object sender, RoutedEventArgs e)
        {
            FrameworkElement senderButton = sender as FrameworkElement;

            if (senderButton == null || senderButton.TemplatedParent == null)
                return;

            Window currentWindow = senderButton.TemplatedParent as Window;
            if (currentWindow == null)
                return;

            currentWindow.WindowState = WindowState.Minimized;
        }

        private void MaximizeWindow(object sender, RoutedEventArgs e)
        {
            FrameworkElement senderButton = sender as FrameworkElement;

            if (senderButton == null || senderButton.TemplatedParent == null)
                return;

            Window currentWindow = senderButton.TemplatedParent as Window;
            if (currentWindow == null)
                return;

            // Toggles the state: a maximized window is restored to Normal, and a normal or
            // minimized one is maximized.
            if (currentWindow.WindowState == WindowState.Maximized)
                currentWindow.WindowState = WindowState.Normal;
            else
                currentWindow.WindowState = WindowState.Maximized;
        }

        private void MouseDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement senderButton = sender as FrameworkElement;

            if (senderButton == null || senderButton.TemplatedParent == null)
                return;

            Window currentWindow = senderButton.TemplatedParent as Window;
            if (currentWindow == null)
                return;
            // DragMove moves the whole window with the mouse while the button stays pressed.
            currentWindow.DragMove();
        }
    }
}

/*
 * Wraps one WPF Window for snapping: it re-raises the window's LocationChanged as a direct routed
 * LocationChanged event and hooks the window's Win32 message stream to watch left-button releases.
 * On a release while DockMode is WantDock, it hit-tests the mouse position and raises WantDock
 * only if VisualTreeHelperEx.FindVisualParent finds a "toggleButton" ancestor of the element under
 * the cursor. The public fields hold the snapping state that a manager reads and writes between
 * those events.
 */
namespace Zenlelio.Micro.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Interop;
    using System.Windows.Media.Animation;
    using System.Windows.Controls;
    using Zenlelio.Micro.Utilities;
    using System.Windows.Input;

    internal class SnappingToolWindow : UIElement
    {
        /// <summary>
        /// Direct routing means only handlers added on this instance, through the event wrappers
        /// below, receive these events.
        /// </summary>
        public static readonly RoutedEvent LocationChangedEvent = EventManager.RegisterRoutedEvent("LocationChanged", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(SnappingToolWindow));
        public static readonly RoutedEvent WantDockEvent = EventManager.RegisterRoutedEvent("WantDock", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(SnappingToolWindow));

        /// <summary>
        /// The window must already have a native handle, for example after it has been shown;
        /// before that the helper's Handle is zero and there is no HwndSource to hook.
        /// </summary>
        public SnappingToolWindow(Window window)
        {
            this.window = window;
            this.window.LocationChanged += new EventHandler(window_LocationChanged);
            HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(this.window).Handle);
            source.AddHook(new HwndSourceHook(WndProc));
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == 0x0202) //WM_LBUTTONUP
            {
                // Leaving handled false lets the window process the button release normally; the
                // hook only observes it.
                handled = false;
                if (DockMode == DockMode.WantDock)
                {
                    IInputElement el = window.InputHitTest(Mouse.GetPosition(window));
                    if (el != null)
                    {
                        DependencyObject obj = VisualTreeHelperEx.FindVisualParent(el as DependencyObject, "toggleButton");
                        if (obj != null)
                        {
                            RaiseEvent(new RoutedEventArgs(WantDockEvent, this));
                        }
                    }
                }
            }

            return IntPtr.Zero;
        }

        void window_LocationChanged(object sender, EventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(LocationChangedEvent, this));
        }

        public event RoutedEventHandler LocationChanged
        {
            add
            {
                AddHandler(LocationChangedEvent, value);
            }
            remove
            {
                RemoveHandler(LocationChangedEvent, value);
            }
        }

        public event RoutedEventHandler WantDock
        {
            add
            {
                AddHandler(WantDockEvent, value);
            }
            remove
            {
                RemoveHandler(WantDockEvent, value);
            }
        }

        public Window window;

        public DockMode DockMode;
        public SnappingToolWindow DockWindow;
        public List<SnappingToolWindow> DockGroup;
        public Dock Dock = Dock.Bottom;
    }
}

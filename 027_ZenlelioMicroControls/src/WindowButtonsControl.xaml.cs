using System.Windows.Controls;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using Zenlelio.Micro.Resources.Icons;
using System.Windows.Automation;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Definiert die Schaltflächen für
    /// - Schließen
    /// - Maximieren
    /// - Minmimieren
    /// </summary>
    public partial class WindowButtonsControl : ContentControl
    {
        /// <summary>
        /// Erstellt eine neue Instanz der Klasse WindowButtonsControl.
        /// </summary>
        public WindowButtonsControl()
        {
            // Builds the button bar from the XAML; the maximize button starts with the compressed
            // icon, which matches the default WindowState of Normal.
            InitializeComponent();
        }

        #region Events

        /// <summary>
        /// Raised, wenn das Fenster minimiert werden soll
        /// </summary>
        public event RoutedEventHandler Minimize
        {
            // The events are routed events, so handlers are stored on the element itself and not
            // in a delegate field; a parent can also attach through the static event identifier.
            add { AddHandler(MinimizeEvent, value); }
            remove { RemoveHandler(MinimizeEvent, value); }
        }
        #region Eine Routed Event deklarieren
        /// <summary>
        /// Identifiziert das WindowButtonsControl.Minimize Routed Event.
        /// </summary>
        public static readonly RoutedEvent MinimizeEvent =
            EventManager.RegisterRoutedEvent("Minimize", RoutingStrategy.Direct, typeof(RoutedEventHandler),
                              typeof(WindowButtonsControl));

        #endregion

        /// <summary>
        /// Raised, wenn das Fenster maximiert werden soll
        /// </summary>
        public event RoutedEventHandler Maximize
        {
            add { AddHandler(MaximizeEvent, value); }
            remove { RemoveHandler(MaximizeEvent, value); }
        }
        #region Eine Routed Event deklarieren
        /// <summary>
        /// Identifiziert das WindowButtonsControl.Maximize Routed Event.
        /// </summary>
        public static readonly RoutedEvent MaximizeEvent =
            EventManager.RegisterRoutedEvent("Maximize", RoutingStrategy.Direct, typeof(RoutedEventHandler),
                              typeof(WindowButtonsControl));

        #endregion

        /// <summary>
        /// Raised, wenn das Fenster über zwei Monitore gestreckt werden soll
        /// </summary>
        public event RoutedEventHandler MaximizeOver2Screens
        {
            add { AddHandler(MaximizeOver2ScreensEvent, value); }
            remove { RemoveHandler(MaximizeOver2ScreensEvent, value); }
        }

        #region Eine Routed Event deklarieren
        /// <summary>
        /// Identifiziert das WindowButtonsControl.MaximizeOver2Screens Routed Event.
        /// </summary>
        public static readonly RoutedEvent MaximizeOver2ScreensEvent =
            EventManager.RegisterRoutedEvent("MaximizeOver2Screens", RoutingStrategy.Direct, typeof(RoutedEventHandler),
                              typeof(WindowButtonsControl));

        #endregion

        /// <summary>
        /// Raised, wenn das Fenster geschlossen werden soll
        /// </summary>
        public event RoutedEventHandler Close
        {
            add { AddHandler(CloseEvent, value); }
            remove { RemoveHandler(CloseEvent, value); }
        }
        #region Eine Routed Event deklarieren
        /// <summary>
        /// Identifiziert das WindowButtonsControl.Close Routed Event.
        /// </summary>
        public static readonly RoutedEvent CloseEvent =
            EventManager.RegisterRoutedEvent("Close", RoutingStrategy.Direct, typeof(RoutedEventHandler),
                              typeof(WindowButtonsControl));

        #endregion
        #endregion

        #region DependencyProperties
        /// <summary>
        /// WindowState Property
        /// </summary>
        public static readonly DependencyProperty WindowStateProperty =
            DependencyProperty.Register("WindowState", typeof(WindowState), typeof(WindowButtonsControl),
                new UIPropertyMetadata(WindowState.Normal, WindowStateChanged));

        /// <summary>
        /// Gets or sets the WindowState property.
        /// </summary>
        public WindowState WindowState
        {
            // This value is not read from any window; the host must keep it in sync, otherwise the
            // maximize icon shows the wrong state.
            get { return (WindowState)GetValue(WindowStateProperty); }
            set { SetValue(WindowStateProperty, value); }
        }
        /// <summary>
        /// Handles changes to the WindowState property.
        /// </summary>
        private static void WindowStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static and shared by every instance, so the instance is recovered
            // from the dependency object.
            WindowButtonsControl target = d as WindowButtonsControl;
            if (target == null)
            {
                return;
            }
            // Maximize/Restore Icon
            if (target.WindowState == WindowState.Normal)
            {
                // A new icon instance is created on each change because one visual element can
                // have only one parent.
                target.maximizeWindowButton.Content = new ApplicationBarCompressed();
            }
            else if (target.WindowState == WindowState.Maximized)
            {
                // Minimized leaves the icon unchanged, so after restore from minimized the last
                // Normal or Maximized icon is still shown.
                target.maximizeWindowButton.Content = new ApplicationBarMaximized();
            }
        }


        /// <summary>
        /// MinimizeVisible Property
        /// </summary>
        public static readonly DependencyProperty MinimizeVisibleProperty =
            DependencyProperty.Register("MinimizeVisible", typeof(bool), typeof(WindowButtonsControl),
                new UIPropertyMetadata(true));

        /// <summary>
        /// Gets or sets the MinimizeVisible property.
        /// </summary>
        public bool MinimizeVisible
        {
            get { return (bool)GetValue(MinimizeVisibleProperty); }
            set { SetValue(MinimizeVisibleProperty, value); }
        }

        /// <summary>
        /// MaximizeVisible Property
        /// </summary>
        public static readonly DependencyProperty MaximizeVisibleProperty =
            DependencyProperty.Register("MaximizeVisible", typeof(bool), typeof(WindowButtonsControl),
                new UIPropertyMetadata(true));

        /// <summary>
        /// Gets or sets the MaximizeVisible property.
        /// </summary>
        public bool MaximizeVisible
        {
            get { return (bool)GetValue(MaximizeVisibleProperty); }
            set { SetValue(MaximizeVisibleProperty, value); }
        }
        /// <summary>
        /// MaximizeOver2ScreensVisible Property
        /// </summary>
        public static readonly DependencyProperty MaximizeOver2ScreensVisibleProperty =
            DependencyProperty.Register("MaximizeOver2ScreensVisible", typeof(bool), typeof(WindowButtonsControl),
                new UIPropertyMetadata(false));

        /// <summary>
        /// Gets or sets the MaximizeOver2ScreensVisible property.
        /// </summary>
        public bool MaximizeOver2ScreensVisible
        {
            // The default is false, unlike the other two visibility flags, so the two-screen
            // button appears only when a host enables it.
            get { return (bool)GetValue(MaximizeOver2ScreensVisibleProperty); }
            set { SetValue(MaximizeOver2ScreensVisibleProperty, value); }
        }
        #endregion

        #region Button-Events

        private void OnMinimizeWindow(object sender, RoutedEventArgs e)
        {
            // The sender button is not passed on; the source is this control, so handlers cannot
            // tell which inner button fired.
            RaiseEvent(new RoutedEventArgs(MinimizeEvent, this));
        }

        private void OnMaximizeWindow(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(MaximizeEvent, this));
        }
        private void OnMaximizeOver2ScreensWindow(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(MaximizeOver2ScreensEvent, this));
        }
        private void OnCloseWindow(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(CloseEvent, this));
        }
        #endregion

    }
}

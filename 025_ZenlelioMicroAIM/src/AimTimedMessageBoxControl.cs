using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.AIM
{
	/// <summary>
	/// Interaction logic for TimedMessageBoxControl.xaml
	/// </summary>
    public partial class AimTimedMessageBoxControl : System.Windows.Controls.UserControl
    {
        #region Dependency properties

        /// <summary>
        /// Title is kept as a dependency property so the XAML can bind to it.
        /// </summary>
        public static readonly DependencyProperty TitleProperty 
                    = DependencyProperty.Register("Title", typeof(string), typeof(AimTimedMessageBoxControl), new UIPropertyMetadata());

        #endregion

        #region Routed Events

        /// <summary>
        /// With direct routing, only handlers attached to this control itself receive Close.
        /// </summary>
        public static readonly RoutedEvent CloseEvent = EventManager.RegisterRoutedEvent("Close", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(AimTimedMessageBoxControl));

        /// <summary>
        /// Close event, raised when the id or ok button is pressed. 
        /// Listen to this event to close a dialog or otherwise control the animation.
        /// </summary>
        public event RoutedEventHandler Close
        {
            add { AddHandler(CloseEvent, value); }
            remove { RemoveHandler(CloseEvent, value); }
        }
        #endregion

        /// <summary>
        /// Gets or sets the title of this window.
        /// </summary>
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
        
        public AimTimedMessageBoxControl()
        {            
            this.InitializeComponent();
        }

        /// <summary>
        /// initiates the closinf of this window.
        /// </summary>
        private void OnCloseWindow(object sender, RoutedEventArgs e)
        {
            this.RaiseEvent(new RoutedEventArgs(CloseEvent, this));
            this.CloseWindow(sender, e);
        }

        /// <summary>
        /// Closes the nearest enclosing WindowFrame; this does nothing if the sender is not a
        /// ContentControl or is not inside such a frame.
        /// </summary>
        private void CloseWindow(object sender, RoutedEventArgs e)
        {
            ContentControl button;
            button = sender as ContentControl;
            if (button == null)
                return;

            DependencyObject obj = Zenlelio.Micro.Utilities.VisualTreeHelperEx.FindVisualParent(button, typeof(Zenlelio.Micro.Controls.WindowFrame));

            Window window = obj as Zenlelio.Micro.Controls.WindowFrame;

            if (window == null)
                return;            
            window.Close();
        }
    }
}

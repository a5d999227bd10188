using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Localization;
using Zenlelio.Micro.Resources.Icons;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.AIM
{
    /// <summary>
    /// Interaction logic for AimDyeDatabaseControl.xaml
    /// </summary>
    public partial class AimDyeDatabaseControl : UserControl
    {
        /// <summary> 
        /// Declaration of a RoutedEvent. 
        /// </summary> 
        public static readonly RoutedEvent CloseEvent = EventManager.RegisterRoutedEvent("Close",
            RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(AimDyeDatabaseControl));

        /// <summary> 
        /// Declaration of a close event. 
        /// </summary> 
        public event RoutedEventHandler Close
        {
            add { this.AddHandler(CloseEvent, value); }
            remove { this.RemoveHandler(CloseEvent, value); }
        }

        #region Title

        /// <summary>
        /// A dependency property that holds the title.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string),
            typeof(AimDyeDatabaseControl), new UIPropertyMetadata());

        /// <summary>
        /// Gets or sets the title of this control instance.
        /// </summary>
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
        #endregion

        /// <summary>
        /// Creates a new Control instance.
        /// </summary>
        public AimDyeDatabaseControl()
        {
            // Loads the dialog layout from XAML; the close buttons in that markup are expected to
            // route to OnCloseWindow.
            InitializeComponent();
        }

        /// <summary>
        /// Listeners get the Close event first, then the hosting WindowFrame is closed.
        /// </summary>
        private void OnCloseWindow(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(AimDyeDatabaseControl.CloseEvent, this));
            CloseWindow(sender, e);
        }

        /// <summary>
        /// Walks up from the sender to the enclosing WindowFrame; a sender that is not a
        /// ContentControl, or one with no frame above it, is ignored.
        /// </summary>
        private void CloseWindow(object sender, RoutedEventArgs e)
        {
            ContentControl window = sender as ContentControl;
            if (window == null) return;

            DependencyObject dependencyObject = VisualTreeHelperEx.FindVisualParent(window, typeof(WindowFrame));

            WindowFrame w = dependencyObject as WindowFrame;
            if (w == null) return;

            w.Close();
        }
    }
}

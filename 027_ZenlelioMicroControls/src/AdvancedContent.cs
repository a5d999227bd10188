using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Zenlelio.Micro.CoreControls
{
    /// <summary>
    /// Template Content with support for AdvancedMode
    /// </summary>
    public partial class AdvancedContent : ContentControl
    {
        /// <summary>
        /// Defaults to true, so the content counts as advanced unless a user of the control sets it
        /// to false.
        /// </summary>
        public static readonly DependencyProperty UseAdvancedModeProperty =
            DependencyProperty.Register("UseAdvancedMode", typeof(bool), typeof(AdvancedContent), new UIPropertyMetadata(true));

        public bool UseAdvancedMode
        {
            get { return (bool)GetValue(UseAdvancedModeProperty); }
            set { SetValue(UseAdvancedModeProperty, value); }
        }

        /// <summary>
        /// The template and the use of UseAdvancedMode come from the XAML part of this class.
        /// </summary>
        public AdvancedContent()
        {
            InitializeComponent();
            Loaded += (sender, e) => RaiseEvent(new RoutedEventArgs(AdvancedContentAddedEvent, this));
        }

        /// <summary>
        /// Raised (bubbling) each time the content is loaded into the element tree, so that an
        /// ancestor can count the advanced content inside it.
        /// </summary>
        public static readonly RoutedEvent AdvancedContentAddedEvent =
            EventManager.RegisterRoutedEvent("AdvancedContentAdded", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdvancedContent));

    }
}

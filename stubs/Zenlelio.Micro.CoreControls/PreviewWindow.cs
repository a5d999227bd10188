// Stand-in for PreviewWindow of the absent control library Zenlelio.Micro.CoreControls: the panel that shows a function's preview over an image view.
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.CoreControls
{
    /// <summary>
    /// A panel with its size mode (maximized, half size, split) and a RequestRefresh event that
    /// asks the owner to render the preview again.
    /// </summary>
    public class PreviewWindow : ContentControl
    {
        public static readonly RoutedEvent RequestRefreshEvent =
            EventManager.RegisterRoutedEvent("RequestRefresh", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PreviewWindow));

        public static readonly RoutedEvent RequestHalfSizeEvent =
            EventManager.RegisterRoutedEvent("RequestHalfSize", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PreviewWindow));

        public static readonly RoutedEvent RequestCustomSizeEvent =
            EventManager.RegisterRoutedEvent("RequestCustomSize", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PreviewWindow));

        public static readonly RoutedEvent RequestMaximizeEvent =
            EventManager.RegisterRoutedEvent("RequestMaximize", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PreviewWindow));

        /// <summary>Raised when IsPreviewSplitMode changes.</summary>
        public static readonly RoutedEvent PreviewSplitModeChangedEvent =
            EventManager.RegisterRoutedEvent("PreviewSplitModeChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PreviewWindow));

        public static readonly DependencyProperty IsMaximizedProperty =
            DependencyProperty.Register("IsMaximized", typeof(bool), typeof(PreviewWindow), new PropertyMetadata(false));

        public static readonly DependencyProperty IsHalfSizeProperty =
            DependencyProperty.Register("IsHalfSize", typeof(bool), typeof(PreviewWindow), new PropertyMetadata(false));

        public static readonly DependencyProperty IsPreviewSplitModeProperty =
            DependencyProperty.Register("IsPreviewSplitMode", typeof(bool), typeof(PreviewWindow), new PropertyMetadata(false,
                (d, e) => ((PreviewWindow)d).RaiseEvent(new RoutedEventArgs(PreviewSplitModeChangedEvent))));

        public event RoutedEventHandler RequestRefresh
        {
            add { AddHandler(RequestRefreshEvent, value); }
            remove { RemoveHandler(RequestRefreshEvent, value); }
        }

        public bool IsMaximized
        {
            get { return (bool)GetValue(IsMaximizedProperty); }
            set { SetValue(IsMaximizedProperty, value); }
        }

        public bool IsHalfSize
        {
            get { return (bool)GetValue(IsHalfSizeProperty); }
            set { SetValue(IsHalfSizeProperty, value); }
        }

        public bool IsPreviewSplitMode
        {
            get { return (bool)GetValue(IsPreviewSplitModeProperty); }
            set { SetValue(IsPreviewSplitModeProperty, value); }
        }
    }
}

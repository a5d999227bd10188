// Stand-in for NavigatorControl of the absent control library Zenlelio.Micro.CoreControls: a frame (FrameRect) that the user places inside a limiting rectangle (FrameLimitationRect); reports each change of the frame.
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.CoreControls
{
    public class NavigatorControl : Control
    {
        public static readonly DependencyProperty FrameRectProperty = DependencyProperty.Register(
            "FrameRect", typeof(Rect), typeof(NavigatorControl), new FrameworkPropertyMetadata(Rect.Empty, OnFrameRectChanged));

        public static readonly DependencyProperty FrameLimitationRectProperty = DependencyProperty.Register(
            "FrameLimitationRect", typeof(Rect), typeof(NavigatorControl), new FrameworkPropertyMetadata(Rect.Empty));

        public static readonly RoutedEvent FrameRectChangedEvent = EventManager.RegisterRoutedEvent(
            "FrameRectChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(NavigatorControl));

        public event RoutedEventHandler FrameRectChanged
        {
            add { AddHandler(FrameRectChangedEvent, value); }
            remove { RemoveHandler(FrameRectChangedEvent, value); }
        }

        /// <summary>
        /// The selected frame; Rect.Empty when nothing is selected.
        /// </summary>
        public Rect FrameRect
        {
            get { return (Rect)GetValue(FrameRectProperty); }
            set { SetValue(FrameRectProperty, value); }
        }

        /// <summary>
        /// The rectangle the frame may not leave.
        /// </summary>
        public Rect FrameLimitationRect
        {
            get { return (Rect)GetValue(FrameLimitationRectProperty); }
            set { SetValue(FrameLimitationRectProperty, value); }
        }

        private static void OnFrameRectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NavigatorControl control = (NavigatorControl)d;
            control.RaiseEvent(new RoutedEventArgs(FrameRectChangedEvent, control));
        }
    }
}

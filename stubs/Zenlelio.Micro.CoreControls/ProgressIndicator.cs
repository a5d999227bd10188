// Stand-in for ProgressIndicator of the absent control library Zenlelio.Micro.CoreControls: a busy indicator that runs (indeterminate progress) while IsRunning is set.
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.CoreControls
{
    public class ProgressIndicator : ProgressBar
    {
        public static readonly DependencyProperty IsRunningProperty = DependencyProperty.Register(
            "IsRunning", typeof(bool), typeof(ProgressIndicator), new FrameworkPropertyMetadata(false, OnIsRunningChanged));

        public ProgressIndicator()
        {
            Width = 16;
            Height = 16;
            Visibility = Visibility.Hidden;
        }

        public bool IsRunning
        {
            get { return (bool)GetValue(IsRunningProperty); }
            set { SetValue(IsRunningProperty, value); }
        }

        private static void OnIsRunningChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ProgressIndicator indicator = (ProgressIndicator)d;
            bool running = (bool)e.NewValue;
            indicator.IsIndeterminate = running;
            indicator.Visibility = running ? Visibility.Visible : Visibility.Hidden;
        }
    }
}

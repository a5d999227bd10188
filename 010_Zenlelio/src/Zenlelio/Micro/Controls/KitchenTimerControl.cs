/*
 * Countdown timer panel that passes its routed commands to ApplicationCommandManager and stops its
 * timer when it is removed from view.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.ViewModels;

namespace Zenlelio.Micro.Controls
{
    public partial class KitchenTimerControl : UserControl
    {
        public KitchenTimerControl()
        {
            InitializeComponent();
        }

        protected void RoutedCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ApplicationCommandManager.InvokeRoutedCommand(sender, e);
        }

        /// <summary>
        /// DataContext must be an ObjectDataProvider wrapping a KitchenTimerViewModel. Any other
        /// context, or a timer whose TimerDisabled is true, leaves the view model unchanged, so
        /// StopTimer is only called on an enabled timer.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            var dataProvider = DataContext as ObjectDataProvider;
            if(dataProvider != null)
            {
                var provider = dataProvider.Data as KitchenTimerViewModel;
                if(provider != null)
                {
                    if (provider.TimerDisabled == false)
                    {
                        provider.StopTimer();
                    }
                }
            }
        }      
    }
}

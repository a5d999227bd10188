/*
 * Shows the radiation-exposure timer panel and hands every routed command it handles to
 * ApplicationCommandManager.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.ViewModels;

namespace Zenlelio.Micro.Controls
{
    public partial class DosimeterControl : UserControl
    {
        public DosimeterControl()
        {
            InitializeComponent();
        }

        protected void RoutedCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ApplicationCommandManager.InvokeRoutedCommand(sender, e);
        }

        /// <summary>
        /// Stops a running timer when the control is unloaded, so the timer is not left running
        /// without its panel. Nothing happens unless DataContext is an ObjectDataProvider whose
        /// Data is a DosimeterViewModel with TimerDisabled false.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            var dataProvider = DataContext as System.Windows.Data.ObjectDataProvider;
            if(dataProvider != null)
            {
                var provider = dataProvider.Data as DosimeterViewModel;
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

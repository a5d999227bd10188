/*
 * OK calls Apply on the ScalingDialogViewModel held in DataContext and then closes the dialog;
 * Cancel closes without applying. When DataContext holds some other type, nothing is applied but
 * the dialog still closes.
 */
using System.Windows;
using System.Windows.Controls;

using CyriTix.ViewModels;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.CoreControls;

namespace CyriTix.Windows
{
    [Window("ScalingDialog", true)]
    public partial class ScalingDialogWindow : Window
    {
        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        public ScalingDialogWindow()
        {
            this.InitializeComponent();
        }

        #region private methods
        private void WindowButtonsControl_OK(object sender, RoutedEventArgs e)
        {
            ScalingDialogViewModel model = this.DataContext as ScalingDialogViewModel;
            if (model != null)
            {
                model.Apply();
            }

            this.Close();
        }

        private void WindowButtonsControl_Cancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion private methods
    }
}

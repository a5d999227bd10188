/*
 * A window for checking support points that tells its VerifySupportPointsViewModel when it closes.
 * Closing through the button or any other way passes through OnClosed, which calls
 * OnVerifyWindowClosed only when DataContext is that view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Acquisition.Windows
{
    /// <summary>
    /// Interaction logic for VerifySupportPointsWindow.xaml
    /// </summary>
    [Reflection.Window("VerifySupportPoints", false)]
    public partial class VerifySupportPointsWindow : System.Windows.Window
    {
        public VerifySupportPointsWindow()
        {
            this.InitializeComponent();
        }

        protected override void OnClosed(EventArgs e)
        {
            Acquisition.ViewModels.VerifySupportPointsViewModel vm = this.DataContext as Acquisition.ViewModels.VerifySupportPointsViewModel;
            if (vm != null)
            {
                vm.OnVerifyWindowClosed();
            }
            base.OnClosed(e);
        }

        private void CloseButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }
    }
}

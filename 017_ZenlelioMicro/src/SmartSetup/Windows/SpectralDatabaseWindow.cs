/*
 * Browses the spectral and dye databases, one tab each, against a SpectralDatabaseViewModel that
 * each window creates. The New, Open, Save and Delete commands bound in the markup go through the
 * executed handler to the shared command manager, so the window itself holds no database logic.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.SmartSetup.ViewModels;

namespace Zenlelio.Micro.SmartSetup.Windows
{
    /// <summary>
    /// Interaction logic for SpectralDatabaseWindow.xaml
    /// </summary>
    [Window("SpectralDatabase", true)]
    public partial class SpectralDatabaseWindow : Window
    {
        public SpectralDatabaseWindow() :
            base()
        {
            InitializeComponent();

            // A new view model is built for every window instance, after the markup tree exists.
            SpectralDatabaseViewModel spectralDatabaseViewModel = new SpectralDatabaseViewModel();
            this.DataContext = spectralDatabaseViewModel;
        }

        private void RoutedCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            ApplicationCommandManager.CanInvokeRoutedCommand(sender, e);
        }

        private void RoutedCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The arguments are forwarded unchanged, with Delete taking the same route as the file
            // commands.
            ApplicationCommandManager.InvokeRoutedCommand(sender, e);
        }
    }
}

/*
 * Hosts the rule editor for setup proposals. Once the markup is loaded, it creates a new
 * RulebookViewModel as the data context. The New, Open, Save and SaveAs commands bound in the
 * markup all go to the shared command manager, so this class holds no command logic.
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
    /// Interaction logic for RulebookEditorWindow.xaml
    /// </summary>
    [Window("RulebookEditor", true)]
    public partial class RulebookEditorWindow : Window
    {
        public RulebookEditorWindow() :
            base()
        {
            InitializeComponent();

            // Each window instance creates its own view model and does not reuse one from an
            // earlier window.
            RulebookViewModel viewModel = new RulebookViewModel();

            this.DataContext = viewModel;
        }

        private void RoutedCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            ApplicationCommandManager.CanInvokeRoutedCommand(sender, e);
        }

        private void RoutedCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The sender and arguments are passed on unchanged.
            ApplicationCommandManager.InvokeRoutedCommand(sender, e);
        }
    }
}

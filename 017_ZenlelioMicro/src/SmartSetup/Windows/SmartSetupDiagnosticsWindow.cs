/*
 * Shows the diagnostic proposal trees against a SmartSetupEngineViewModel that each window creates
 * for itself. Two routed commands of its own are kept in static fields and exposed through static
 * properties, so the markup can reference them with x:Static. Those two, along with New, Open,
 * Save and Refresh, all go through the executed handler to the shared command manager, so no
 * command logic sits in the window.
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
    /// Interaction logic for SmartSetupDiagnosticsWindow.xaml
    /// </summary>
    [Window("SmartSetupDiagnostics", true)]
    public partial class SmartSetupDiagnosticsWindow : Window
    {
        #region Private data

        /// <summary>
        /// These are static, so every window instance and every x:Static reference in the markup
        /// share one command object per action.
        /// </summary>
        private static RoutedCommand showSampledSpectraCommand = new RoutedCommand();
        private static RoutedCommand showBandSpectraCommand = new RoutedCommand();

        #endregion

        #region Construction

        public SmartSetupDiagnosticsWindow() :
            base()
        {
            InitializeComponent();

            // The view model is created after InitializeComponent, and the markup's bindings
            // resolve against it once DataContext is assigned.
            SmartSetupEngineViewModel viewModel = new SmartSetupEngineViewModel();
            this.DataContext = viewModel;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// This is a read-only accessor for the markup's x:Static lookup, while the backing field
        /// stays private.
        /// </summary>
        public static RoutedCommand ShowSampledSpectraCommand
	    {
            get { return SmartSetupDiagnosticsWindow.showSampledSpectraCommand; }
	    }

        public static RoutedCommand ShowBandSpectraCommand
	    {
            get { return SmartSetupDiagnosticsWindow.showBandSpectraCommand; }
	    }

        #endregion

        #region Private methods

        private void RoutedCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            ApplicationCommandManager.CanInvokeRoutedCommand(sender, e);
        }

        private void RoutedCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Custom and built-in commands take this same path with the sender and arguments
            // unchanged.
            ApplicationCommandManager.InvokeRoutedCommand(sender, e);
        }
        
        #endregion
    }
}

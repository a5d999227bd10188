/*
 * Forwards every routed command that reaches the control's markup CommandBinding to
 * Application.ApplicationCommandManager, along with the can-execute queries for those commands.
 * The handlers pass sender and arguments through unchanged. Whether a command runs or is allowed
 * is decided entirely there.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Resources;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Interaction logic for LocalEventLogControl.xaml
    /// </summary>
    public partial class LocalEventLogControl
    {
        #region Private Methods

        /// <summary>
        /// Wired to the Executed event of the CommandBinding declared in the markup.
        /// </summary>
        private void RoutedCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Application.ApplicationCommandManager.InvokeRoutedCommand(sender, e);
        }

        private void RoutedCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            Application.ApplicationCommandManager.CanInvokeRoutedCommand(sender, e);
        }

        #endregion Private Methods

        #region Public Methods
        public LocalEventLogControl()
        {
            InitializeComponent();
        }
        #endregion Public Methods
    }
}

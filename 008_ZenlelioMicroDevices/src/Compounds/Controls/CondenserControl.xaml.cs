/*
 * Code-behind for the condenser panel. Besides loading its markup, it turns a left double-click on
 * an item into the application's "ExecuteCondenserSet" routed command, with executeButton as the
 * command target.
 */
using System.Windows.Controls;
using System.Windows.Input;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Devices.Compounds.Controls
{
    /// <summary>
    /// This class tries to represent a condenser device control
    /// </summary>
    public partial class CondenserControl
    {
        #region Private Methods
        /// <summary>
        /// Handles the double click event of an item. Executes the command "ExecuteCondenserSet".
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void Item_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                var routedCommand = ApplicationCommandManager.Instance.OpenRoutedCommand("ExecuteCondenserSet");
                // The command is looked up by name; if it is not found, or CanExecute is false for
                // that target, the double-click does nothing.
                if (routedCommand != null &&
                    routedCommand.CanExecute(null, executeButton))
                {
                    routedCommand.Execute(null, executeButton);
                }
            }
            // The event is marked handled for every mouse button, so even ignored right or middle
            // double-clicks stop bubbling here.
            e.Handled = true;
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CondenserControl"/> class.
        /// </summary>
        public CondenserControl()
        {
            InitializeComponent();
        }
        #endregion
    }
}

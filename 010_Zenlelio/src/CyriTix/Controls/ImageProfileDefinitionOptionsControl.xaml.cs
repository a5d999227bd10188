/*
 * Backs the profile option panel: every command binding in its XAML sends executed routed commands
 * to one private handler, which forwards them unchanged to ApplicationCommandManager.
 */
namespace CyriTix.Controls
{
    using System.Windows.Controls;
    using System.Windows.Input;

    using Zenlelio.Micro.Application;

    /// <summary>
    /// Interaction logic for imageProfileDefinitionOptionsControl.xaml
    /// </summary>
    public partial class ImageProfileDefinitionOptionsControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ImageProfileDefinitionOptionsControl"/> class.
        /// </summary>
        public ImageProfileDefinitionOptionsControl()
        {
            // Builds the buttons and grid distance slider from XAML and attaches the command
            // bindings to the handler.
            this.InitializeComponent();
        }

        /// <summary>
        /// Routed Command Executed
        /// </summary>
        /// <param name="sender">
        /// The sender
        /// </param>
        /// <param name="e">
        /// The e
        /// </param>
        private void RoutedCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Sender and event arguments are passed on as received.
            ApplicationCommandManager.InvokeRoutedCommand(sender, e);
        }
    }
}

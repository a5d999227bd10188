/*
 * Code-behind for the region and constant-background panel. Routed commands are handed to the
 * application command manager, and pressing Enter in the constant box commits its text to the
 * bound source.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Zenlelio.Micro.Application;

namespace Zenlelio.Micro.Processing.Controls
{
    /// <summary>
    /// Interaction logic for ImagePhysiologyROIOptionsControl.xaml
    /// </summary>
    public partial class ImagePhysiologyROIOptionsControl
    {
        public ImagePhysiologyROIOptionsControl()
        {
            InitializeComponent();
        }

        private void RoutedCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ApplicationCommandManager.InvokeRoutedCommand(sender, e);
        }

        private void OnConstantTextBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Return)
            {
                TextBox textBox = sender as TextBox;

                if (textBox == null)
                {
                    return;
                }

                // TextBox.Text bindings update on LostFocus by default, so Enter pushes the typed
                // value without leaving the box; an unbound box is left alone.
                BindingExpression binding = textBox.GetBindingExpression(TextBox.TextProperty);

                if (binding != null)
                {
                    binding.UpdateSource();
                }
            }
        }
    }
}

/*
 * Gives the histogram option panel one handler for every routed command its XAML command bindings
 * catch, and hands each one unchanged to ApplicationCommandManager.
 */
namespace CyriTix.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;

    using Zenlelio.Micro.Application;
    using Zenlelio.Micro.Resources;

    /// <summary>
    /// Interaction logic for ImageHistogramViewOptionsControl.xaml
    /// </summary>
    public partial class ImageHistogramViewOptionsControl : UserControl
    {
        public ImageHistogramViewOptionsControl()
        {
            // Loads the XAML and attaches its command bindings to RoutedCommandExecuted.
            this.InitializeComponent();
        }

        public void RoutedCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ApplicationCommandManager.InvokeRoutedCommand(sender, e);
        }
    }
}

using System.Windows;
using System.Windows.Input;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.CoreControls;

namespace CyriTix.Controls
{
    public partial class Image2dViewControl
    {
        /// <summary>
        /// Creates the function preview control on first use: it lies over the image in mainGrid
        /// (split mode moves it to previewGrid) and its window's size requests are handled here.
        /// </summary>
        private void EnsureFunctionPreviewControl()
        {
            if (this.functionPreviewControl != null)
            {
                return;
            }

            this.functionPreviewControl = new FunctionPreviewControl();
            this.functionPreviewControl.SizeChanged += this.PreviewCanvas_SizeChanged;

            PreviewWindow previewWindow = this.functionPreviewControl.PreviewWindow;
            previewWindow.RequestRefresh += this.PreviewWindow_RequestRefresh;
            previewWindow.AddHandler(PreviewWindow.RequestHalfSizeEvent, new RoutedEventHandler(this.PreviewWindow_RequestHalfSize));
            previewWindow.AddHandler(PreviewWindow.RequestCustomSizeEvent, new RoutedEventHandler(this.PreviewWindow_RequestCustomSize));
            previewWindow.AddHandler(PreviewWindow.RequestMaximizeEvent, new RoutedEventHandler(this.PreviewWindow_RequestMaximize));
            previewWindow.AddHandler(PreviewWindow.PreviewSplitModeChangedEvent, new RoutedEventHandler(this.PreviewWindow_PreviewSplitModeChanged));

            this.mainGrid.Children.Add(this.functionPreviewControl);
        }

        /// <summary>
        /// Makes this view the target of the commands it executes itself while its viewer has the
        /// focus (undone by UnregisterActiveCommandTarget when the focus goes).
        /// </summary>
        private void RegisterActiveCommandTarget()
        {
            ApplicationCommandManager commandManager = ApplicationCommandManager.Instance;
            commandManager.RegisterActiveCommandTarget(this, ExtendedCommands.CopyROI, this.CopyROICommandExecuted, this.CanCopyROICommandExecute);
            commandManager.RegisterActiveCommandTarget(this, ExtendedCommands.UseAsBleachROI, this.UseAsBleachROICommandExecuted, this.CanUseAsBleachROICommandExecute);
            commandManager.RegisterActiveCommandTarget(this, ApplicationCommands.Paste, this.PasteCommandExecuted, null);
        }
    }
}

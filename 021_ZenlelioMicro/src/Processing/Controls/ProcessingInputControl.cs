/*
 * Wraps a FunctionInputControl, the channel gallery, whose DataContext follows
 * DataContext.ProcessingViewModel.FunctionViewModel.InputViewModel of this wrapper, so the gallery
 * switches whenever any object along that path is replaced.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Zenlelio.Micro.Processing.ViewModels;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Controls
{
    /// <summary>
    /// Displays the FunctionInputControl which hast the inputtable channels as a gallery panel
    /// </summary>
    [SupportsAdvancedMode(true)]
    public class ProcessingInputControl :  ContentControl
    {
        public ProcessingInputControl()
        {
            Uid = "ProcessingInputControlUid";
            IsTabStop = false;
            
            var inputControl = new FunctionInputControl();
            Content = inputControl;

            Binding binding = new Binding("DataContext.ProcessingViewModel.FunctionViewModel.InputViewModel");
            // Source is the wrapper itself, so the path starts at the wrapper's own DataContext
            // and not the inner control's.
            binding.Source = this;
            BindingOperations.SetBinding( inputControl, FrameworkElement.DataContextProperty, binding);
        }
    }
}

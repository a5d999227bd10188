/*
 * Wraps a FunctionOutputControl whose DataContext follows
 * DataContext.ProcessingViewModel.FunctionViewModel.OutputViewModel of this wrapper, so the inner
 * control switches whenever any object along that path is replaced.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Zenlelio.Micro.Processing.ViewModels;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Controls
{
    /// <summary>
    /// Displays the FunctionOutputControl which displays output naming options
    /// </summary>
    [SupportsAdvancedMode(true)]
    public class ProcessingOutputControl : ContentControl
    {
        public ProcessingOutputControl()
        {
            Uid = "ProcessingOutputControlUid";
            // Keeps the wrapper out of the tab order so that Tab moves straight into the inner
            // control.
            IsTabStop = false;

            var outputControl = new FunctionOutputControl();
            Content = outputControl;

            Binding binding = new Binding("DataContext.ProcessingViewModel.FunctionViewModel.OutputViewModel");
            binding.Source = this;
            BindingOperations.SetBinding(outputControl, FrameworkElement.DataContextProperty, binding);
        }
    }
}

/*
 * Item list whose data context is the parameter collection itself, so items bind to the collection
 * rather than to a parent view model.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;
using Zenlelio.Micro.Processing.ViewModels;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Controls
{
    /// <summary>
    /// Interaction logic for FunctionParameterItemsControl.xaml
    /// </summary>
    public partial class FunctionParameterItemsControl : ItemsControl
    {
        public FunctionParameterItemsControl()
        {
            // Initialize the control
            InitializeComponent();
        }

        /// <summary>
        /// A null collection just leaves the data context null.
        /// </summary>
        public FunctionParameterItemsControl([CanBeNull] ObservableCollection<SingleFunctionParameterViewModel> parameters)
            : this()
        {
            // set corresponding viewmodel
            DataContext = parameters;
        }
    }
}

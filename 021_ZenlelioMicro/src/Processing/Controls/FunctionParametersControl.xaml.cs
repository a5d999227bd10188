/*
 * Shows the parameter editor for a processing function. It accepts the parameter view model
 * directly or derives it from a function view model or from a raw function. Every constructor
 * funnels into the one that sets the data context: raw functions are first wrapped in a new
 * FunctionViewModel, and a parameter view model of another type leaves the data context null.
 */
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Processing.Reflection;
using Zenlelio.Micro.Processing.ViewModels;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Controls
{
    /// <summary>
    /// Interaction logic for FunctionParametersControl.xaml
    /// </summary>
    public partial class FunctionParametersControl : ExtendedUserControl
    {
        public FunctionParametersControl()
        {
            // Initialize the control
            InitializeComponent();
        }

        public FunctionParametersControl([CanBeNull] FunctionParametersViewModel viewModel)
            : this()
        {
            // set corresponding viewmodel
            DataContext = viewModel;
        }

        /// <summary>
        /// Dereferences functionViewModel at once, so a null argument throws a
        /// NullReferenceException before any XAML loads.
        /// </summary>
        public FunctionParametersControl([NotNull] FunctionViewModel functionViewModel)
            : this(functionViewModel.ParameterViewModel as FunctionParametersViewModel)
        {
        }

        public FunctionParametersControl(FunctionBase function)
            : this(new FunctionViewModel(function, false))
        {
        }

        public FunctionParametersControl(GeneralizedFunction function)
            : this(new FunctionViewModel(function, false))
        {
        }

    }
}

/*
 * Shows the input channels of a processing function in a gallery list. The parameterless
 * constructor lets the DataContext be inherited. The public constructor chains to the internal
 * one, which sets the input view model, and then puts the whole function view model in its place.
 */
using System.Windows.Controls;

using Zenlelio.Micro.Processing.ViewModels;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Controls
{
    /// <summary>
    /// Interaction logic for FunctionInputControl.xaml
    /// </summary>
    [SupportsAdvancedMode(true)]
    public partial class FunctionInputControl : UserControl
    {
        public FunctionInputControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the FunctionInputControl class.
        /// </summary>
        /// <param name="functionViewModel">Processing function viewmodel.</param>
        public FunctionInputControl([NotNull] FunctionViewModel functionViewModel)
            : this(functionViewModel.InputViewModel as FunctionInputViewModel)
        {
            // functionViewModel must be non-null because its InputViewModel is read in the chained
            // call; an InputViewModel of another type arrives there as null.
            DataContext = functionViewModel;
        }


        /// <summary>
        /// Initializes a new instance of the FunctionInputControl class.
        /// </summary>
        /// <param name="viewModel">Function input viewmodel.</param>
        internal FunctionInputControl(FunctionInputViewModel viewModel)
            : this()
        {
            DataContext = viewModel;
        }
    }
}

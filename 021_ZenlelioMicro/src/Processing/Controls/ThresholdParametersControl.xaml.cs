/*
 * Hosts an auto-threshold button and a method selector; the view-model constructor sets a
 * ThresholdParametersViewModel as DataContext, while the parameterless one lets it be inherited
 * from the parent.
 */
using System.Windows.Controls;
using Zenlelio.Micro.Processing.ViewModels;

namespace Zenlelio.Micro.Processing.Controls
{
    /// <summary>
    /// Interaction logic for ThresholdParametersControl.xaml
    /// </summary>
    internal partial class ThresholdParametersControl : UserControl
    {
        public ThresholdParametersControl()
        {
            InitializeComponent();
        }

        public ThresholdParametersControl(ThresholdParametersViewModel viewModel)
            : this()
        {
            DataContext = viewModel;
        }
    }
}

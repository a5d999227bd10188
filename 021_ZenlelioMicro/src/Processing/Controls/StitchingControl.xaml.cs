/*
 * Hosts a stitching settings layout, is marked as supporting advanced mode, and can take a
 * StitchingViewModel as its data context.
 */
using System.Windows.Controls;

using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Processing.ViewModels;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Controls
{
    [SupportsAdvancedMode(true)]
    public partial class StitchingControl : ExtendedUserControl
    {
        public StitchingControl()
        {
            // Initialize the control
            InitializeComponent();
        }

        /// <summary>
        /// Runs the parameterless constructor first, so the XAML is loaded before the data context
        /// is set.
        /// </summary>
        public StitchingControl(StitchingViewModel viewModel)
            : this()
        {
            // set corresponding viewmodel
            this.DataContext = viewModel;
        }
    }
}

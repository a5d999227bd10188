/*
 * Batch analysis view: constructed either bare or with an AnalysisBatchViewModel that becomes its
 * DataContext, with the layout defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Analyzing.ViewModels;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Analyzing.Controls
{
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Interaction logic for AnalysisBatchControl.xaml
    /// </summary>
    public partial class AnalysisBatchControl : ExtendedUserControl
    {
        #region Construction

        /// <summary>
        /// The constructor.
        /// </summary>
        public AnalysisBatchControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor so the XAML tree exists before the DataContext
        /// is assigned.
        /// </summary>
        public AnalysisBatchControl(AnalysisBatchViewModel viewModel)
            : this()
        {
            this.DataContext = viewModel;
        }

        #endregion

    }
}

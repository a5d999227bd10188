/*
 * Hosts a diagnostics test-result tree and gives it a new TestResultViewModel as its data context.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.ViewModels;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Interaction logic for TestResultControl.xaml
    /// </summary>
    public partial class TestResultControl : UserControl
    {
        #region Constructor(s) and Destructore

        /// <summary>
        /// Constructor
        /// </summary>
        public TestResultControl() {
            // Assigned before InitializeComponent, so the XAML bindings find this view model when
            // they are created.
            DataContext = new TestResultViewModel();

            InitializeComponent();
        }

        #endregion

    }
}

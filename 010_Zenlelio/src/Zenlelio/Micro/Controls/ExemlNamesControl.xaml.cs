/*
 * Names editor that gives its markup's editor element to the base control and ends edit mode
 * through the base helper, applied to the names grid.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Controls {
    /// <summary>
    /// Interaction logic for ExemlNamesControl.xaml
    /// </summary>
    public partial class ExemlNamesControl : ExemlControl {
        public ExemlNamesControl() {
            InitializeComponent();
        }


        protected override FrameworkElement Editor {
            get { return editor; }
        }


        protected override void LeaveEditMode() {
            // Hands the names grid to the base overload, rather than committing a binding group
            // here.
            LeaveEditMode(namesGrid);
        }
    }
}

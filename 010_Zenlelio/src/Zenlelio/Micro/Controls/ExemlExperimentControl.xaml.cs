/*
 * Experiment editor that gives its markup's editor element to the base control and ends edit mode
 * through that element's binding group.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Zenlelio.Micro.Controls {
    /// <summary>
    /// Interaction logic for ExemlExperimentControl.xaml
    /// </summary>
    public partial class ExemlExperimentControl : ExemlControl {
        public ExemlExperimentControl() {
            InitializeComponent();
        }


        protected override FrameworkElement Editor {
            get { return editor; }
        }


        protected override void LeaveEditMode() {
            // CommitEdit validates and writes every binding in the group. If any of them fails,
            // CancelEdit drops all pending values, so a partial edit never stays on screen.
            if ( !Editor.BindingGroup.CommitEdit() ) {
                Editor.BindingGroup.CancelEdit();
            }
        }
    }
}

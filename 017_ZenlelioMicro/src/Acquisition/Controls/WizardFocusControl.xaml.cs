/*
 * Code-behind for the focus page, which only builds its XAML content and registers the control
 * with ObjectObserver, with no handlers of its own.
 */
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for WizardFocusControl.xaml
    /// </summary>
    public partial class ScanProfileWizardFocusControl : ExtendedUserControl
    {
        public ScanProfileWizardFocusControl()
        {
            InitializeComponent();
            ObjectObserver.Instance.Register(this);
        }
    }
}

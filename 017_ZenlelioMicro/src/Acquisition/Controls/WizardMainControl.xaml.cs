/*
 * Wizard main control that only loads its markup and registers itself with the shared object
 * observer when constructed.
 */
using Zenlelio.Micro.Acquisition.Wizards;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Acquisition.Controls
{
    public partial class ScanProfileWizardMainControl : ExtendedUserControl
    {
        public ScanProfileWizardMainControl()
        {
            InitializeComponent();

            ObjectObserver.Instance.Register(this);
        }
    }
}

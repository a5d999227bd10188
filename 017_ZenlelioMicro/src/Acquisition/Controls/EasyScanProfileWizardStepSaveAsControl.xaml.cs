/*
 * Plainest view of the easy scan-profile wizard's step (absent from the first commit): it only loads
 * its markup; its data context is the EasyScanProfileWizard, as for the other easy steps' controls.
 */
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Acquisition.Controls
{
    public partial class EasyScanProfileWizardStepSaveAsControl : ExtendedUserControl
    {
        public EasyScanProfileWizardStepSaveAsControl()
        {
            InitializeComponent();
            if (ObjectObserver.Instance.TrackUIElements)
            {
                ObjectObserver.Instance.Register(this);
            }
        }
    }
}

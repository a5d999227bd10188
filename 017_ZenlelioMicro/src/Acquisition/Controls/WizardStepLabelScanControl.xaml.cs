/*
 * Label-scan wizard step control that only loads its markup and registers itself with the shared
 * object observer when it is constructed.
 */
using System.Windows;
using System.Windows.Media.Animation;

using Zenlelio.Micro.Acquisition.Wizards;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Acquisition.Controls
{
    public partial class ScanProfileWizardStepLabelScanControl : ExtendedUserControl
    {
        public ScanProfileWizardStepLabelScanControl()
        {
            InitializeComponent();

            ObjectObserver.Instance.Register(this);
        }
    }
}

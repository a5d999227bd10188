/*
 * Scan-step wizard control, marked with the advanced-mode attribute, that only loads its markup
 * and registers itself with the shared object observer.
 */
using System.Windows;
using System.Windows.Media.Animation;

using Zenlelio.Micro.Acquisition.Wizards;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition.Controls
{
    [SupportsAdvancedMode(true)]
    public partial class ScanProfileWizardStepScanControl : ExtendedUserControl
    {
        public ScanProfileWizardStepScanControl()
        {
            InitializeComponent();

            ObjectObserver.Instance.Register(this);
        }
    }
}

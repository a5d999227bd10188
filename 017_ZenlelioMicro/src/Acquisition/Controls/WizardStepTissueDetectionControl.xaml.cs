/*
 * Tissue-detection wizard step control, marked with the advanced-mode attribute, that only loads
 * its markup and registers itself with the shared object observer.
 */
using System.Windows;

using Zenlelio.Micro.Acquisition.Wizards;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition.Controls
{
    [SupportsAdvancedMode(true)]
    public partial class ScanProfileWizardStepTissueDetectionControl : ExtendedUserControl
    {
        public ScanProfileWizardStepTissueDetectionControl()
        {
            InitializeComponent();

            ObjectObserver.Instance.Register(this);
        }
    }
}

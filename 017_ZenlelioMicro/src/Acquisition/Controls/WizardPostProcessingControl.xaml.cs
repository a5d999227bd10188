/*
 * Maps the three stitching radio buttons onto the wizard's working scan profile. Each choice
 * writes StitchingMode, and None and Online also clear FuseDuringStitching. The handler tells the
 * buttons apart by comparing sender with the named fields. It does nothing when DataContext is not
 * an IScanProfileWizard.
 */
using System.Windows.Controls;
using System.Windows;

using Zenlelio.Micro.Acquisition.Wizards;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for WizardPostProcessingControl.xaml
    /// </summary>
    public partial class ScanProfileWizardPostProcessingControl : ExtendedUserControl
    {
        public ScanProfileWizardPostProcessingControl()
        {
            InitializeComponent();
            ObjectObserver.Instance.Register(this);
        }

        private void OnButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            IScanProfileWizard wizard = this.DataContext as IScanProfileWizard;

            if (wizard != null)
            {
                if (sender == this.buttonStitchingNone)
                {
                    wizard.WorkScanProfile.ScanProfileCommonData.StitchingMode = Zenlelio.Micro.Acquisition.StitchingModes.None;
                    wizard.WorkScanProfile.ScanProfileCommonData.FuseDuringStitching = false; 
                }
                else if (sender == this.buttonStitchingOnline)
                {
                    wizard.WorkScanProfile.ScanProfileCommonData.StitchingMode = Zenlelio.Micro.Acquisition.StitchingModes.Online;
                    wizard.WorkScanProfile.ScanProfileCommonData.FuseDuringStitching = false; 
                }
                else if (sender == this.buttonStitchingOffline)
                {
                    // FuseDuringStitching is left as it was, so of these three choices only
                    // Offline can keep it set.
                    wizard.WorkScanProfile.ScanProfileCommonData.StitchingMode = Zenlelio.Micro.Acquisition.StitchingModes.Offline;
                }
            }
        }
    }
}

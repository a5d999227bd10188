/*
 * Turns clicks on the scan-type page's radio buttons into settings on the wizard in DataContext.
 * These settings are the scan type, the detection kind, the coarse and fine channel choices, and
 * the fluorescence threshold base. The two buttons of each radio group write opposite values to
 * one property. The scan-type buttons also set a help identifier, which can only be set when
 * DataContext is the concrete ScanProfileWizard. The page also exposes the tissue detection modes
 * as a list built from their enum.
 */
using System.Windows.Controls;
using System.Windows;

using Zenlelio.Micro.Acquisition.Wizards;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for WizardStepScanTypeControl.xaml
    /// </summary>
    public partial class ScanProfileWizardStepScanTypeControl : ExtendedUserControl
    {
        public ScanProfileWizardStepScanTypeControl()
        {
            InitializeComponent();
            ObjectObserver.Instance.Register(this);
        }

        /// <summary>
        /// Created for each control instance as a field initializer, so it already exists when the
        /// constructor body runs.
        /// </summary>
        MetadataListItemCollection tissueDetectionModes = MetadataListItemCollection.ForEnum(typeof(TissueDetectionModes));
        public MetadataListItemCollection TissueDetectionModes
        {
            get { return this.tissueDetectionModes; }
        }

        private void OnButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            IScanProfileWizard wizard = this.DataContext as IScanProfileWizard;

            if (wizard != null)
            {
                // Buttons are identified by reference, so a renamed or new button needs its own
                // branch here, or its clicks are ignored.
                if (sender == this.buttonBrightField)
                {
                    wizard.IsFluorescense = false;

                    // HelpId is set through the concrete type. With any other IScanProfileWizard
                    // the scan type still changes, but the help identifier stays as it was.
                    ScanProfileWizard realWizard = this.DataContext as ScanProfileWizard;
                    if(realWizard != null)
                    {
                        realWizard.HelpId = "9050";
                    }
                }
                else if (sender == this.buttonFluorescence)
                {
                    wizard.IsFluorescense = true;

                    ScanProfileWizard realWizard = this.DataContext as ScanProfileWizard;
                    if (realWizard != null)
                    {
                        realWizard.HelpId = "9056";
                    }
                }
                else if (sender == this.buttonTissue)
                {
                    wizard.IsMarkerRecognition = false;
                }
                else if (sender == this.buttonMarker)
                {
                    wizard.IsMarkerRecognition = true;
                }
                else if (sender == this.buttonUseChannelCoarse)
                {
                    wizard.UseRACCoarse = false;
                }
                else if (sender == this.buttonUseRACCoarse)
                {
                    wizard.UseRACCoarse = true;
                }
                else if (sender == this.buttonUseChannelFine)
                {
                    wizard.UseRACFine = false;
                }
                else if (sender == this.buttonUseRACFine)
                {
                    wizard.UseRACFine = true;
                }
                else if (sender == this.buttonFluoTissueTresholdBasePrescan)
                {
                    // These two buttons write to the working scan profile directly instead of to a
                    // wizard property.
                    wizard.WorkScanProfile.TdFluoThresholdBasedBase = TDFluoThresholdBase.Prescan;
                }
                else if (sender == this.buttonFluoTissueTresholdBasePreview)
                {
                    wizard.WorkScanProfile.TdFluoThresholdBasedBase = TDFluoThresholdBase.Preview;
                }
            }
        }
    }
}

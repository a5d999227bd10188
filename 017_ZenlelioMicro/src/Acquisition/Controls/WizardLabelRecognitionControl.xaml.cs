/*
 * Code-behind for the label recognition page: it loads its XAML, registers with ObjectObserver and
 * lets a button start a label test run through the wizard.
 */
namespace Zenlelio.Micro.Acquisition.Controls
{
    using System.Windows;

    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.Diagnostics;

    /// <summary>
    /// Interaction logic for WizardLabelRecognitionControl.xaml
    /// </summary>
    public partial class ScanProfileWizardLabelRecognitionControl : ExtendedUserControl
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ScanProfileWizardLabelRecognitionControl"/> class.
        /// </summary>
        public ScanProfileWizardLabelRecognitionControl()
        {
            this.InitializeComponent();
            ObjectObserver.Instance.Register(this);
        }

        #endregion Constructors and Destructors
        
        #region Methods

        private void ButtonTestRecognition(object sender, RoutedEventArgs e)
        {
            // Only a ScanProfileWizard data context can run the test; with any other context the
            // click does nothing.
            Zenlelio.Micro.Acquisition.Wizards.ScanProfileWizard vm = this.DataContext as Zenlelio.Micro.Acquisition.Wizards.ScanProfileWizard;

            if (vm != null)
            {
                // Passes "Label" and the progress text to the wizard, which runs the temporary
                // label and preview processing.
                vm.StartTempLabelandPreview("Label", "Label processing running");
            }
        }

        #endregion Methods
    }
}

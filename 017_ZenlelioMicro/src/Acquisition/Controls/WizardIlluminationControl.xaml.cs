/*
 * Code-behind for the illumination page of the scan profile wizard; it only loads its XAML and
 * registers the control with ObjectObserver.
 */
namespace Zenlelio.Micro.Acquisition.Controls
{
    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.Diagnostics;

    /// <summary>
    /// Interaction logic for WizardIlluminationControl.xaml
    /// </summary>
    public partial class ScanProfileWizardIlluminationControl : ExtendedUserControl
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ScanProfileWizardIlluminationControl"/> class.
        /// </summary>
        public ScanProfileWizardIlluminationControl()
        {
            this.InitializeComponent();
            // Registration happens on every construction, with no TrackUIElements check.
            ObjectObserver.Instance.Register(this);
        }

        #endregion Constructors and Destructors
    }
}

/*
 * Code-behind for the stage page of the scan profile wizard; it loads its XAML and registers the
 * control with ObjectObserver on every construction.
 */
namespace Zenlelio.Micro.Acquisition.Controls
{
    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.Diagnostics;

    /// <summary>
    /// Interaction logic for WizardStageControl.xaml
    /// </summary>
    public partial class ScanProfileWizardStageControl : ExtendedUserControl
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ScanProfileWizardStageControl"/> class.
        /// </summary>
        public ScanProfileWizardStageControl()
        {
            this.InitializeComponent();
            ObjectObserver.Instance.Register(this);
        }

        #endregion Constructors and Destructors
    }
}

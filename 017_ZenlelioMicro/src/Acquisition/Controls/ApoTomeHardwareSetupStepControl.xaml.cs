/*
 * Code-behind for the hardware setup step page of the wizard; it loads markup holding an empty
 * grid and adds no behavior of its own.
 */
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for ApoTomeHardwareSetupStepControl.xaml
    /// </summary>
    public partial class ApoTomeHardwareSetupStepControl : ExtendedUserControl
    {
        /// <summary>
        /// Initializes a new instance of the ApoTomeHardwareSetupStepControl class.
        /// </summary>
        public ApoTomeHardwareSetupStepControl()
        {
            this.InitializeComponent();
        }
    }
}

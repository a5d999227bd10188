/*
 * Code-behind for the channel setup step page; it loads markup holding an empty grid and contains
 * no further logic.
 */
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for ApoTomeChannelSetupStepControl.xaml
    /// </summary>
    public partial class ApoTomeChannelSetupStepControl : ExtendedUserControl
    {
        /// <summary>
        /// Initializes a new instance of the ApoTomeChannelSetupStepControl class.
        /// </summary>
        public ApoTomeChannelSetupStepControl()
        {
            this.InitializeComponent();
        }
    }
}

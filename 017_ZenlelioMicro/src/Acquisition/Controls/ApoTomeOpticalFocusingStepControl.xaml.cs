/*
 * Code-behind for the optical focusing step page; it only loads its markup, an empty grid, and
 * defines no further behavior.
 */
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for ApoTomeOpticalFocusingStepControl.xaml
    /// </summary>
    public partial class ApoTomeOpticalFocusingStepControl : ExtendedUserControl
    {
        /// <summary>
        /// Initializes a new instance of the ApoTomeOpticalFocusingStepControl class.
        /// </summary>
        public ApoTomeOpticalFocusingStepControl()
        {
            this.InitializeComponent();
        }
    }
}

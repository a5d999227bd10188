/*
 * Code-behind for the camera alignment step page; it only loads its markup, which holds an empty
 * grid, and adds no logic.
 */
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for ApoTomeCameraAlignmentStepControl.xaml
    /// </summary>
    public partial class ApoTomeCameraAlignmentStepControl : ExtendedUserControl
    {
        /// <summary>
        /// Initializes a new instance of the ApoTomeCameraAlignmentStepControl class.
        /// </summary>
        public ApoTomeCameraAlignmentStepControl()
        {
            this.InitializeComponent();
        }
    }
}

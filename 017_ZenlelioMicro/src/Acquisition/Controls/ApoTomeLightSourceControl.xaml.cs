/*
 * Code-behind for an ExtendedUserControl whose XAML layout is an empty Grid, and the constructor
 * only loads that markup.
 */
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for ApoTomeLightSourceControl.xaml
    /// </summary>
    public partial class ApoTomeLightSourceControl
        : ExtendedUserControl
    {
        #region Constructors
        public ApoTomeLightSourceControl()
        {
            InitializeComponent();
        }
        #endregion
    }
}

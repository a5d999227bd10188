/*
 * Code-behind for the ocular light switch panel; it only loads its XAML, leaving all behavior to
 * the markup and its data bindings.
 */
using Zenlelio.Micro.Resources;

using System.Windows;
using System.Windows.Controls;

using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
    #region OcularLightSwitchControl

    public partial class OcularLightSwitchControl : ExtendedUserControl
    {
        #region ctor

        public OcularLightSwitchControl()
        {
            // Loads the XAML, the control's only setup step.
            InitializeComponent();
        }
        #endregion  
    }

    #endregion
}

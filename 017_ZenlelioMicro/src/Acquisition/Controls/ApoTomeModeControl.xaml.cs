/*
 * Code-behind for the ApoTome mode panel; the constructor only loads the XAML, and all display and
 * input handling lives in the markup.
 */
using System.Windows;
using System.Windows.Controls;

using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.ApoTome;
using Zenlelio.Micro.Resources;
using Zenlelio.Micro.Resources.Icons;

using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
    #region ApoTomeModeControl

    public partial class ApoTomeModeControl : ExtendedUserControl
    {
        #region ctor

        public ApoTomeModeControl()
        {
            // Builds the XAML element tree; the control has no other setup or state of its own.
            InitializeComponent();
        }
        #endregion
    }
    #endregion
}

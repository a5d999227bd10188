/*
 * Code-behind for the bleaching panel, which only loads its XAML; its content and bindings are
 * defined in the markup.
 */
using System.Windows;
using System.Windows.Controls;

using Zenlelio.Micro.Resources;

using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
    #region BleachingControl

    public partial class BleachingControl : ExtendedUserControl
    {
        #region ctor

        public BleachingControl()
        {
            // Loads the markup; this is the only work the constructor does.
            InitializeComponent();
        }
        #endregion
    }
    #endregion
}

/*
 * Code-behind for the capture options panel; it only loads its XAML, so the panel's behavior comes
 * from the markup and its bindings.
 */
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Resources;
using Zenlelio.Micro.Resources.Icons;
using System.Windows;
using System.Windows.Controls;

using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
    #region AcquisitionOptionsControl

    public partial class AcquisitionOptionsControl : ExtendedUserControl
    {
        #region ctor

        public AcquisitionOptionsControl()
        {
            // InitializeComponent builds the tree from XAML; named elements stay null until it has
            // run.
            InitializeComponent();            
        }
        #endregion  
    }

    #endregion
}

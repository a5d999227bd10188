/*
 * Code-behind for the panel that sets up single-tile regions by sample carrier; its constructor
 * only loads the markup layout.
 */
using System.Windows;
using System.Windows.Controls;

using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
    public partial class SingleTileRegionSetupBySampleCarrierControl : ExtendedUserControl
    {
        #region public constructor
        public SingleTileRegionSetupBySampleCarrierControl()
        {
            InitializeComponent();
        }
        #endregion
    }
}

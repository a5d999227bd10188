/*
 * Code-behind for the panel that sets up single-tile regions by location; its constructor only
 * loads the markup layout.
 */
using System.Windows;
using System.Windows.Controls;

using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
    public partial class SingleTileRegionSetupByLocationControl : ExtendedUserControl
    {
        #region public constructor
        public SingleTileRegionSetupByLocationControl()
        {
            InitializeComponent();
        }
        #endregion
    }
}

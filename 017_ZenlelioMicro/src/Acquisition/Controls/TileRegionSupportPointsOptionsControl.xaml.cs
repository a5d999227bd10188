/*
 * Code-behind for the support point options panel; it only loads its XAML layout and holds no
 * logic of its own.
 */
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
    public partial class TileRegionSupportPointsOptionsControl : ExtendedUserControl
    {
        #region ctor

        public TileRegionSupportPointsOptionsControl()
        {
            this.InitializeComponent();
        }

        #endregion ctor
    }
}

/*
 * Code-behind for the tile region properties options panel; it only loads its XAML layout and
 * holds no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Acquisition.ViewModels;

namespace Zenlelio.Micro.Acquisition.Controls
{
    public partial class TileRegionPropertiesOptionsControl : ExtendedUserControl
    {
        #region ctor

        public TileRegionPropertiesOptionsControl()
        {
            this.InitializeComponent();
        }

        #endregion ctor
    }
}

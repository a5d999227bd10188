/*
 * Code-behind for the single-tile region properties options panel; its constructor only loads the
 * layout defined in markup.
 */
using System.Windows;
using System.Windows.Controls;

using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
    public partial class SingleTileRegionPropertiesOptionsControl : ExtendedUserControl
    {
        #region public constructor
        public SingleTileRegionPropertiesOptionsControl()
        {
            InitializeComponent();
        }
        #endregion
    }
}

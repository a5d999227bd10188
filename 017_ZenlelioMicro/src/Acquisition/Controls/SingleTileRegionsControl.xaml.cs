/*
 * Code-behind for the single-tile regions panel; it does nothing beyond loading its markup-defined
 * layout.
 */
using System.Windows;
using System.Windows.Controls;

using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
    public partial class SingleTileRegionsControl : ExtendedUserControl
    {
        #region public constructor
        public SingleTileRegionsControl()
        {
            InitializeComponent();
        }
        #endregion
    }
}

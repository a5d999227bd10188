/*
 * Code-behind for the single-tile region setup panel; its constructor only loads the layout
 * defined in markup.
 */
using System.Windows;
using System.Windows.Controls;

using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
    public partial class SingleTileRegionSetupControl : ExtendedUserControl
    {
        #region public constructor
        public SingleTileRegionSetupControl()
        {
            InitializeComponent();
        }
        #endregion
    }
}

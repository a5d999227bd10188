/*
 * Code-behind for a user control that carries SupportsAdvancedMode(true) and only builds its
 * components, so any behavior for choosing predefined tile region profiles comes from its markup
 * and data context.
 */
using System.Windows.Controls.Primitives;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Provides a control that is able to select a profile for predefined <see cref="Zenlelio.Micro.Tiles.TileRegion"/>s.
    /// </summary>
    [SupportsAdvancedMode(true)]
    public partial class PredefinedTileRegionSetupControl : ExtendedUserControl
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="PredefinedTileRegionSetupControl"/> class.
        /// </summary>
        public PredefinedTileRegionSetupControl()
        {
            InitializeComponent();
        }
        #endregion Constructors
    }
}

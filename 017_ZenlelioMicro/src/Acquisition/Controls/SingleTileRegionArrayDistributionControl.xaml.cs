/*
 * Code-behind for a user control whose markup holds only a slider named biasSlider; the
 * constructor loads that markup, and nothing here sets the slider's range or value.
 */
using System.Windows.Controls;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for SingleTileRegionArrayDistributionControl.xaml
    /// </summary>
    public partial class SingleTileRegionArrayDistributionControl : Zenlelio.Micro.CoreControls.ExtendedUserControl
    {
        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SingleTileRegionArrayDistributionControl"/> class.
        /// </summary>
        public SingleTileRegionArrayDistributionControl()
        {
            InitializeComponent();
        }

        #endregion
    }
}

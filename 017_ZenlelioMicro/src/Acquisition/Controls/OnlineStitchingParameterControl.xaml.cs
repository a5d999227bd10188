using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// The tiles view's popup of online stitching settings; its DataContext is an OnlineStitchingParameterViewModel
    /// (TilesControl sets it and applies the settings when the popup closes).
    /// </summary>
    public partial class OnlineStitchingParameterControl : ExtendedUserControl
    {
        public OnlineStitchingParameterControl()
        {
            InitializeComponent();
        }
    }
}

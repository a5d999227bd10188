/*
 * Loads an empty grid from markup; the class is sealed and marked SupportsAdvancedMode(true), and
 * its constructor does nothing besides InitializeComponent.
 */
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.Controls
{
    /// <summary>
    /// Feature selection control for selecting the measurement features
    /// used for analyzing the detected objects.
    /// </summary>
    [SupportsAdvancedMode(true)]
    public sealed partial class FeatureSelectionControl : ExtendedUserControl
    {
        public FeatureSelectionControl()
        {
            this.InitializeComponent();
        }
    }
}

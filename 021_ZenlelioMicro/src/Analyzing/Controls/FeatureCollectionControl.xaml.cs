/*
 * Hosts an empty grid declared in markup; the constructor only loads that markup, so any content
 * or behaviour has to come from the ExtendedUserControl base or from added XAML.
 */
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.Controls
{
    /// <summary>
    /// Interaction logic for FeatureCollectionControl.xaml
    /// </summary>
    public partial class FeatureCollectionControl : ExtendedUserControl
    {
        #region initalization code

        public FeatureCollectionControl()
        {
            InitializeComponent();
        }

        #endregion initalization code
    }
}

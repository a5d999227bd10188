/*
 * Stacks two ExtendedListView lists, selectedFeaturesList above selectedDrawFeaturesList. The
 * code-behind only loads them, so their items and column contents come from bindings or callers.
 */
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Analyzing.Controls
{
    /// <summary>
    /// Interaction logic for FeatureListViewControl.xaml
    /// </summary>
    public partial class FeatureListViewControl : ExtendedUserControl
    {
        #region initalization code

        public FeatureListViewControl()
        {
            InitializeComponent();
        }       
        
        #endregion initalization code
    }
}

/*
 * Exposes the shared FeatureManager.Instance to its markup. AvailableFeatures is read from the
 * singleton on each get, and SelectAll and DeselectAll pass true or false to SelectValidFeatures,
 * so every view of that manager sees the change.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Analyzing.Controls
{
    public partial class FeatureSubsetConfigurator : ExtendedUserControl
    {
        public FeatureSubsetConfigurator()
        {
            this.InitializeComponent();
        }

        public AvailableMeasurementFeatureInfoCollection AvailableFeatures
        {
            get { return FeatureManager.Instance.AvailableFeatures; }
        }

        public void SelectAll()
        {
            FeatureManager.Instance.SelectValidFeatures(true);
        }

        public void DeselectAll()
        {
            FeatureManager.Instance.SelectValidFeatures(false);
        }
    }
}

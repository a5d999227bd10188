/*
 * Dialog that hosts the featureSelector control above OK and Cancel buttons. SelectedFeatures
 * passes straight through to that control, so callers set it before ShowDialog and read it after
 * an OK result.
 */
using System.Windows;
using Zenlelio.Micro.Analyzing.Controls;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Analyzing.Controls
{
    [Window("FeatureSelector", true)]
    public sealed partial class FeatureSelectorWindow : Window
    {
        #region Constructors

        public FeatureSelectorWindow()
        {
            this.InitializeComponent();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets or sets the list of selected features
        /// </summary>
        public SelectedFeatures SelectedFeatures
        {
            get { return featureSelector.SelectedFeatures; }
            set { featureSelector.SelectedFeatures = value; }
        }

        #endregion Properties

        #region UI events

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog closes it and makes
            // ShowDialog return this value: true here, false in the cancel handler.
            this.DialogResult = true;
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
        #endregion UI events
    }
}

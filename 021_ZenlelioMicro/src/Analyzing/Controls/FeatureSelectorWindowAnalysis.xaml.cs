/*
 * Dialog around the embedded featureSelector control; OK closes it with a true DialogResult and
 * Cancel with false. SelectedFeatures forwards to that control, so it can be set before the dialog
 * is shown and read once ShowDialog returns.
 */
using System.Windows;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.Controls
{
    /// <summary>
    /// Interaction logic for FeatureSelectorWindowAnalysis.xaml
    /// </summary>
    [Window( "FeatureSelectorAnalysis", true )]
    public sealed partial class FeatureSelectorWindowAnalysis : System.Windows.Window
    {
        #region Construction

        /// <summary>
        /// Default constructor.
        /// </summary>
        public FeatureSelectorWindowAnalysis( )
        {
            InitializeComponent( );
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the selected features.
        /// </summary>
        public SelectedFeatures SelectedFeatures
        {
            // The window stores nothing itself; both accessors forward directly to
            // featureSelector.
            get { return featureSelector.SelectedFeatures; }
            set { featureSelector.SelectedFeatures = value; }
        }
        #endregion

        #region Events

        /// <summary>
        /// Handles the ok button event.
        /// </summary>
        private void OnOkButtonClick( object sender, RoutedEventArgs e )
        {
            DialogResult = true;
        }

        /// <summary>
        /// Handles the cancel button event.
        /// </summary>
        private void OnCancelButtonClick( object sender, RoutedEventArgs e )
        {
            DialogResult = false;
        }
        #endregion
    }
}

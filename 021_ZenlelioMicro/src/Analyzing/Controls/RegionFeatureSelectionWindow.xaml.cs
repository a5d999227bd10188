/*
 * Shows RegionFeatureSelectionControl as a dialog. It closes with a true result on OK or on a
 * double-click inside the control, and with false on Cancel. The double-click handler is attached
 * on Loaded and detached on Unloaded, so it is only wired while the window is shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Analyzing.Controls
{
    /// <summary>
    /// Interaction logic for RegionFeatureSelectionWindow.xaml
    /// </summary>
    [Zenlelio.Micro.Reflection.Window("RegionFeatureSelectionWindow", true)]
    public partial class RegionFeatureSelectionWindow
    {
        #region Construction
        /// <summary>
        /// Default constructor.
        /// </summary>
        public RegionFeatureSelectionWindow()
        {
            InitializeComponent();
        }

        #endregion


        #region Methods

        /// <summary>
        /// Occurs when the window is loaded.
        /// </summary>
        private void OnLoaded( object sender, RoutedEventArgs e )
        {
            // Attached here rather than in the constructor, and matched by the removal in
            // OnUnloaded.
            RegionFeatureSelectionControl1.DblClicked += RegionFeatureSelectionControl1_DblClicked;
        }

        /// <summary>
        /// Closes the window on Dbl Click of an entry.
        /// </summary>
        private void RegionFeatureSelectionControl1_DblClicked( object sender, EventArgs<bool> e )
        {
            // Setting DialogResult closes a window opened with ShowDialog and makes ShowDialog
            // return this value.
            DialogResult = true;
        }
        /// <summary>
        /// Occurs when the window is unloaded.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            RegionFeatureSelectionControl1.DblClicked -= RegionFeatureSelectionControl1_DblClicked;
        }

        /// <summary>
        /// Handle ok event
        /// </summary>
        private void OnOkButtonClick( object sender, RoutedEventArgs e )
        {
            DialogResult = true;
        }

        /// <summary>
        /// Handle cancel event.
        /// </summary>
        private void OnCancelButtonClick( object sender, RoutedEventArgs e )
        {
            DialogResult = false;
        }

		#endregion
		}
}

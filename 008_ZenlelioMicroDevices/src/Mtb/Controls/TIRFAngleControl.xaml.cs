/*
 * TIRF angle panel that keeps its DataContext, cast to TIRFSliderViewModel, in a field and
 * forwards two button clicks to it. The DataContextChanged handler refreshes the field on each
 * change, and the left and right click handlers call GotoTIRFOnLeftSide or GotoTIRFOnRightSide on
 * whichever view model is current. The click handlers therefore rely on the DataContext having
 * been set to that view model type before a button is clicked.
 */
using System.Windows;
using Zenlelio.Micro.Devices.Mtb.ViewModels;

namespace Zenlelio.Micro.Devices.Mtb.Controls
{
    /// <summary>
    /// Interaction logic for TIRFAngleControl.xaml
    /// </summary>
    public partial class TIRFAngleControl
    {
        #region Fields

        /// <summary>
        /// Set only by the DataContextChanged handler; null until a TIRFSliderViewModel becomes the
        /// DataContext, and again whenever the DataContext has another type.
        /// </summary>
        private TIRFSliderViewModel tirfSliderViewModel;
        #endregion Fields

        #region Constructor


        /// <summary>
        /// Initializes a new instance of the <see cref="TIRFAngleControl"/> class.
        /// </summary>
        public TIRFAngleControl()
        {
            // Subscribed ahead of InitializeComponent so a DataContext assigned during XAML
            // loading still updates the field.
            DataContextChanged += TIRFSliderControl_DataContextChanged;
            InitializeComponent();
        }

        #endregion Constructor

        #region Private Methods

        /// <summary>
        /// Handles the DataContextChanged event of the TIRFAngleControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void TIRFSliderControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            tirfSliderViewModel = DataContext as TIRFSliderViewModel;
        }

        /// <summary>
        /// Handles the <see cref="System.Windows.Controls.Primitives.ButtonBase.Click"/> event of the GotoOnLeftSide control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void GotoTIRFOnLeftSide(object sender, RoutedEventArgs e)
        {
            // Reads the field at click time, so after a DataContext swap the click goes to the new
            // view model.
            tirfSliderViewModel.GotoTIRFOnLeftSide();
        }

        /// <summary>
        /// Handles the <see cref="System.Windows.Controls.Primitives.ButtonBase.Click"/> event of the GotoOnRightSide control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void GotoTIRFOnRightSide(object sender, RoutedEventArgs e)
        {
            tirfSliderViewModel.GotoTIRFOnRightSide();
        }

        #endregion Private Methods
    }
}

/*
 * Code-behind for a user control that loads its XAML content and adds one bool dependency
 * property, true by default, that the markup or a host can set or bind to.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Devices.Compounds.Controls
{
    /// <summary>
    /// Interaction logic for VivaTomeImageProcessingControl.xaml
    /// </summary>
    [Zenlelio.Micro.Reflection.SupportsAdvancedMode(true)]
    public partial class VivaTomeImageProcessingControl : Zenlelio.Micro.CoreControls.ExtendedUserControl
    {
        #region IsImageAveragingEnabled

        /// <summary>
        /// The metadata default is true, so averaging reads as enabled until something sets or
        /// binds it to false, the opposite of the false default used by the filter changer's flag.
        /// </summary>
        public static readonly DependencyProperty IsImageAveragingEnabledProperty = DependencyProperty.Register(
            "IsImageAveragingEnabled", typeof(bool), typeof(VivaTomeImageProcessingControl), new FrameworkPropertyMetadata(true));

        /// <summary>
        /// This wrapper only forwards to the dependency property, so code placed here would be
        /// skipped when bindings or styles change the value.
        /// </summary>
        public bool IsImageAveragingEnabled
        {
            get { return (bool)GetValue(IsImageAveragingEnabledProperty); }
            set { SetValue(IsImageAveragingEnabledProperty, value); }
        }

        #endregion

        #region c'tor

        public VivaTomeImageProcessingControl()
        {
            InitializeComponent();
        }

        #endregion
    }
}

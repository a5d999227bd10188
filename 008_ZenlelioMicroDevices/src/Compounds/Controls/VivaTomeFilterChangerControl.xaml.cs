/*
 * Code-behind for a user control whose content comes from its XAML; it adds one bool dependency
 * property, false by default, that the markup or a host can set or bind to.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Devices.Compounds.Controls
{
    /// <summary>
    /// Interaction logic for VivaTomeFilterChangerControl.xaml
    /// </summary>
    [Zenlelio.Micro.Reflection.SupportsAdvancedMode(true)]
    public partial class VivaTomeFilterChangerControl : Zenlelio.Micro.CoreControls.ExtendedUserControl
    {
        #region IsCompactChanger

        /// <summary>
        /// Because the metadata default is false, the property reads false until something sets it,
        /// and the registered name must match the wrapper below for XAML to resolve it.
        /// </summary>
        public static readonly DependencyProperty IsCompactChangerProperty = DependencyProperty.Register(
            "IsCompactChanger", typeof(bool), typeof(VivaTomeFilterChangerControl), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// This wrapper only forwards to GetValue and SetValue, and bindings and styles bypass it,
        /// so logic added here would not run for them.
        /// </summary>
        public bool IsCompactChanger
        {
            get { return (bool)GetValue(IsCompactChangerProperty); }
            set { SetValue(IsCompactChangerProperty, value); }
        }

        #endregion

        #region c'tor

        public VivaTomeFilterChangerControl()
        {
            // Loads the XAML content, which must happen before any named element from the markup
            // is used.
            InitializeComponent();
        }

        #endregion
    }
}

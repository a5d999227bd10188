/*
 * Code-behind for the laser module panel. It subscribes to DataContextChanged before
 * InitializeComponent, so a data context set while the markup loads is already caught. The context
 * is kept as a LaserModuleViewModel, or null for any other type. When the control is unloaded, it
 * disposes lightPathControl.
 */
using Zenlelio.Micro.Devices.Controls;
using Zenlelio.Micro.Devices.Compounds.ViewModels;

namespace Zenlelio.Micro.Devices.Compounds.Controls
{
    public partial class LaserModuleControl
    {
        #region Private Fields
        LaserModuleViewModel laserModuleViewModel = null;
        #endregion
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="LaserModuleControl"/> class.
        /// </summary>
        public LaserModuleControl()
        {
            DataContextChanged += LaserModuleControl_DataContextChanged;
            InitializeComponent();
            Unloaded += YokogawaCSUControl_Unloaded;
        }
        #endregion
        #region Private Event Handler
        void YokogawaCSUControl_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            lightPathControl.Dispose();
        }
        private void LaserModuleControl_DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            laserModuleViewModel = DataContext as LaserModuleViewModel;
        }
        #endregion
    }
}

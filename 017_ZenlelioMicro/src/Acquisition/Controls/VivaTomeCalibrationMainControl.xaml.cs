/*
 * Builds its XAML content, an empty grid, and holds no state, handlers or further logic of its
 * own.
 */
using Zenlelio.Micro.CoreControls;
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for VivaTomeCalibrationMainControl.xaml
    /// </summary>
    public partial class VivaTomeCalibrationMainControl : ExtendedUserControl
    {
        #region construction

        public VivaTomeCalibrationMainControl()
        {
            InitializeComponent();
        }

        #endregion
    }
}

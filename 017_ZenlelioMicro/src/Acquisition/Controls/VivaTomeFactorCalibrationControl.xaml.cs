/*
 * Loads its XAML, which defines only an empty grid; the class adds no fields, handlers or other
 * logic.
 */
using Zenlelio.Micro.CoreControls;
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for VivaTomeFactorCalibrationControl.xaml
    /// </summary>
    public partial class VivaTomeFactorCalibrationControl : ExtendedUserControl
    {
        #region construction

        public VivaTomeFactorCalibrationControl()
        {
            InitializeComponent();
        }

        #endregion
    }
}

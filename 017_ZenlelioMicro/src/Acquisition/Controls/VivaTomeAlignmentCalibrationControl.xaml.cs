/*
 * Code-behind whose only work is building its XAML content, a grid holding one named internal
 * toggle link; it adds no behaviour.
 */
using Zenlelio.Micro.CoreControls;
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for VivaTomeAlignmentCalibrationControl.xaml
    /// </summary>
    public partial class VivaTomeAlignmentCalibrationControl : ExtendedUserControl
    {
        #region construction

        public VivaTomeAlignmentCalibrationControl()
        {
            InitializeComponent();
        }

        #endregion
    }
}

/*
 * Only builds its XAML content, which is an empty grid; the control has no logic or state of its
 * own.
 */
using Zenlelio.Micro.CoreControls;
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for VivaTomeCalculationControl.xaml
    /// </summary>
    public partial class VivaTomeCalculationControl : ExtendedUserControl
    {
        #region construction

        public VivaTomeCalculationControl()
        {
            InitializeComponent();
        }

        #endregion
    }
}

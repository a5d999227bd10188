/*
 * WPF ContentControl that only displays what its XAML markup declares.
 */
namespace Zenlelio.Micro.Resources.Icons
{

    

    using System.Windows;
    using System.Windows.Controls;

    public partial class MiscellaneousScaledCoordinateAxis : ContentControl
    {
        public MiscellaneousScaledCoordinateAxis()
        {
            // Loads the declared content; skipping it leaves the control empty.
            InitializeComponent();
        }
    }
}

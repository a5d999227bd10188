/*
 * Code-behind for the pie chart settings panel, an ExtendedUserControl whose only logic is loading
 * its XAML layout in the constructor.
 */
using System.Windows;

using System.Windows.Controls;

namespace Zenlelio.Micro.Data.Controls
{
    /// <summary>
    /// Interaction logic for PieChartSettingsControl.xaml
    /// </summary>
    public partial class PieChartSettingsControl : Zenlelio.Micro.CoreControls.ExtendedUserControl
    {
        public PieChartSettingsControl()
        {
            InitializeComponent();
        }

    }
}

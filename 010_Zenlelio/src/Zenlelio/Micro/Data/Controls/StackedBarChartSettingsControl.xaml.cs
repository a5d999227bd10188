/*
 * Code-behind for the stacked bar chart settings panel; the ExtendedUserControl constructor only
 * calls InitializeComponent to build the layout declared in XAML.
 */
using System.Windows;

using System.Windows.Controls;
using System.Windows.Media.Animation;
using Zenlelio.Micro.Data.Views;

namespace Zenlelio.Micro.Data.Controls
{
    /// <summary>
    /// Interaction logic for StackedBarChartSettingsControl.xaml
    /// </summary>
    public partial class StackedBarChartSettingsControl : Zenlelio.Micro.CoreControls.ExtendedUserControl
    {
        public StackedBarChartSettingsControl()
        {
            InitializeComponent();
        }

    }
}

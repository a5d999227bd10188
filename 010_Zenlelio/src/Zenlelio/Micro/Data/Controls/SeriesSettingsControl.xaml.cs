/*
 * Code-behind for the series settings panel, an ExtendedUserControl that does nothing beyond
 * loading its XAML layout through InitializeComponent.
 */
using System.Windows;

using System.Windows.Controls;
using Zenlelio.Micro.Data.Views;

namespace Zenlelio.Micro.Data.Controls
{
    /// <summary>
    /// Interaction logic for SeriesSettingsControl.xaml
    /// </summary>
    public partial class SeriesSettingsControl : Zenlelio.Micro.CoreControls.ExtendedUserControl
    {
        public SeriesSettingsControl()
        {
            InitializeComponent();
        }

    }
}

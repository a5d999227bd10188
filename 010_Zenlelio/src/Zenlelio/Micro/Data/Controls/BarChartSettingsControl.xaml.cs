/*
 * Panel for bar colour settings; its code only loads the XAML, so its behaviour comes from the
 * markup and its bindings.
 */
namespace Zenlelio.Micro.Data.Controls
{
  using Zenlelio.Micro.CoreControls;
  using Zenlelio.Micro.Properties;
  using System.Windows.Controls;
  using Zenlelio.Micro.Controls;
    using System.Windows;
  using Zenlelio.Micro.Data.Views;

  /// <summary>
  /// Interaction logic for BarChartSettingsControl.xaml
  /// </summary>
  public partial class BarChartSettingsControl : ExtendedUserControl
  {
        /// <summary>
        /// Initializes a new instance of the <see cref="BarChartSettingsControl"/> class.
        /// </summary>
        public BarChartSettingsControl()

        {
            // Builds the elements declared in the XAML, which must exist before any named element
            // is used.
            this.InitializeComponent();
        }
    }
}

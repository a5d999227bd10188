/*
 * Panel for legend alignment settings whose code only loads its XAML; its behaviour comes from the
 * markup and bindings.
 */
namespace Zenlelio.Micro.Data.Controls
{
  using System.Windows.Controls;
  using Zenlelio.Micro.CoreControls;
  using Zenlelio.Micro.Data.Views;
  using Zenlelio.Micro.Properties;

  /// <summary>
  /// Interaction logic for ChartLegendControl.xaml
  /// </summary>
  public partial class ChartLegendControl : ExtendedUserControl
  {
        /// <summary>
        /// Initializes a new instance of the <see cref="ChartLegendControl"/> class.
        /// </summary>
        public ChartLegendControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The handler is empty, so a new DataContext is handled only by the panel's bindings.
        /// </summary>
        private void ThisControl_DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
        }
    }
}

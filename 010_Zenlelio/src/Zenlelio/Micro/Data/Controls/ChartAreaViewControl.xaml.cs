/*
 * Panel for chart area colour settings whose code only loads its XAML.
 */
namespace Zenlelio.Micro.Data.Controls
{
  using System.Windows.Controls;
  using Zenlelio.Micro.CoreControls;
  using Zenlelio.Micro.Data.Views;
  using System.Windows;
  using Zenlelio.Micro.Properties;

  public partial class ChartAreaViewControl : ExtendedUserControl
  {
    public ChartAreaViewControl()
    {
      this.InitializeComponent();
    }

        /// <summary>
        /// The handler is empty, so DataContext changes reach the panel only through its bindings.
        /// </summary>
        private void ThisControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }
    }
}

/*
 * User control that loads its XAML content and passes its own data context to tab elements as they
 * load.
 */
namespace Zenlelio.Micro.AIM.GUI
{
  using System.Windows;
  using System.Windows.Controls;
  using Zenlelio.Micro.Controls;

  /// <summary>
  /// Interaction logic for AimProcessingControl.xaml
  /// </summary>
  [ZisSupportsAdvancedModeAttribute(false)]
  [ZisSupportsInfo(false)]
  public partial class AimProcessingControl : System.Windows.Controls.UserControl
  {
    public AimProcessingControl()
    {
      this.InitializeComponent();
    }

    /// <summary>
    /// Sender must be a FrameworkElement, or the cast throws.
    /// </summary>
    public void OnTabLoaded(object sender, RoutedEventArgs e)
    {
      ((FrameworkElement)sender).DataContext = this.DataContext;
    }
  }
}

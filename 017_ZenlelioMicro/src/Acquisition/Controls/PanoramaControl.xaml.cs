/*
 * Code-behind for a panorama panel that only loads its markup. The markup's command binding sends
 * every executed routed command to RoutedCommandExecuted.
 */
namespace Zenlelio.Micro.Acquisition.Controls
{
  using System.Windows;
  using System.Windows.Controls;

  using Zenlelio.Micro.CoreControls;
  using Zenlelio.Micro.Resources;

  using Button = System.Windows.Controls.Button;

  /// <summary>
  /// Interaction logic for PanoramaControl.xaml.
  /// </summary>
  public partial class PanoramaControl : ExtendedUserControl
  {
    public PanoramaControl()
    {
      this.InitializeComponent();
    }
  }
}

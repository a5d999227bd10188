/*
 * Code-behind with no behavior beyond initializing this user control from its XAML markup.
 */
namespace Zenlelio.Micro.AIM.Viewer
{
  using System.Windows;
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for AimImageViewerBlockPlayer.xaml
  /// </summary>
  public partial class AimImageViewerBlockPlayer : UserControl
  {
    public AimImageViewerBlockPlayer()
    {
      this.InitializeComponent();
    }
  }
}

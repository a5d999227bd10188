/*
 * Code-behind whose constructor does nothing but load this user control's content defined in XAML.
 */
namespace Zenlelio.Micro.AIM.Viewer
{
  using System.Windows;
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for AimImageViewerBlockTopographySeries.xaml
  /// </summary>
  public partial class AimImageViewerBlockTopographySeries : UserControl
  {
    public AimImageViewerBlockTopographySeries()
    {
      this.InitializeComponent();
    }
  }
}

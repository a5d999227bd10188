/*
 * Code-behind that contains no logic other than loading the XAML content in its constructor.
 */
namespace Zenlelio.Micro.AIM.Viewer
{
  using System.Windows;
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for AimImageViewerTopography.xaml
  /// </summary>
  public partial class AimImageViewerTopography : UserControl
  {
    public AimImageViewerTopography()
    {
      this.InitializeComponent();
    }
  }
}

namespace Zenlelio.Micro.AIM.Viewer
{
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for AimImageViewerOrthoControl.xaml
  /// </summary>
  public partial class AimImageViewerOrthoControl : UserControl
  {
    /// <summary>
    /// Builds the ortho view panel from its XAML.
    /// </summary>
    public AimImageViewerOrthoControl()
    {
      this.InitializeComponent();
    }
  }
}

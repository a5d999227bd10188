namespace Zenlelio.Micro.AIM.Viewer
{
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for AimImageViewerSplitControl.xaml
  /// </summary>
  public partial class AimImageViewerSplitControl : UserControl
  {
    /// <summary>
    /// Builds the split view panel from its XAML.
    /// </summary>
    public AimImageViewerSplitControl()
    {
      this.InitializeComponent();
    }
  }
}

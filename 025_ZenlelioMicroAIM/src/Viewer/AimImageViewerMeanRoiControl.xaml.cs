namespace Zenlelio.Micro.AIM.Viewer
{
  using System.Windows;
  using System.Windows.Controls;
  using Zenlelio.Micro.AIM.API.Presentation;

  public partial class AimImageViewerMeanRoiControl : UserControl
  {
    /// <summary>
    /// Builds the mean ROI panel from its XAML.
    /// </summary>
    public AimImageViewerMeanRoiControl()
    {
      this.InitializeComponent();
    }
  }
}

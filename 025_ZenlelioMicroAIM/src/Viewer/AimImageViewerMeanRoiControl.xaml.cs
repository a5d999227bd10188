/*
 * User control whose code only initializes its XAML-defined content.
 */
namespace Zenlelio.Micro.AIM.Viewer
{
  using System.Windows;
  using System.Windows.Controls;

  public partial class AimImageViewerMeanRoiControl : UserControl
  {
    public AimImageViewerMeanRoiControl()
    {
      this.InitializeComponent();
    }
  }
}

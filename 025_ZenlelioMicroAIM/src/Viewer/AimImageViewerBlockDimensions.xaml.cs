/*
 * User control whose constructor only loads its XAML-defined content.
 */
namespace Zenlelio.Micro.AIM.Viewer
{
  using System.Windows;
  using System.Windows.Controls;

  public partial class AimImageViewerBlockDimensions : UserControl
  {
    public AimImageViewerBlockDimensions()
    {
      this.InitializeComponent();
    }
  }
}

namespace Zenlelio.Micro.AIM.Viewer
{
  using System.Windows;
  using System.Windows.Controls;
  using Zenlelio.Micro.AIM.API.Base;
  using Zenlelio.Micro.AIM.API.Datamodel;
  using Zenlelio.Micro.AIM.API.Datamodel.BlockModule.Imaging.Topography;
  using Zenlelio.Micro.AIM.API.Presentation;
  using Zenlelio.Micro.AIM.Service;
  using Zenlelio.Micro.AIM.Service.BlockModule.Imaging.Topography;

  /// <summary>
  /// Interaction logic for AimImageViewerTopography.xaml
  /// </summary>
  public partial class AimImageViewerTopography : UserControl
  {
    /// <summary>
    /// Builds the topography view from its XAML; all display and bindings come from the markup.
    /// </summary>
    public AimImageViewerTopography()
    {
      this.InitializeComponent();
    }
  }
}

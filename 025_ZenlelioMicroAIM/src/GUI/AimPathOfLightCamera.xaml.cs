namespace Zenlelio.Micro.AIM.GUI
{
  using System.Windows;
  using System.Windows.Controls;
  using Zenlelio.Micro.AIM.API.Datamodel;
  using Zenlelio.Micro.AIM.API.Device;
  using Zenlelio.Micro.AIM.API.View;
  using Zenlelio.Micro.AIM.Resources;
  using Zenlelio.Micro.AIM.Resources.Language;
  using Zenlelio.Micro.AIM.Service;
  using Zenlelio.Micro.AIM.Service.Base;
  using Zenlelio.Micro.CLR;
  using Zenlelio.Micro.UI.Extensibility.Base;

  /// <summary>
  /// Interaction logic for AimPathOfLightCamera.xaml
  /// </summary>
  public partial class AimPathOfLightCamera : UserControl
  {
    /// <summary>
    /// Builds the camera light-path view from its XAML; all layout, bindings and device display are
    /// declared in the markup, not here.
    /// </summary>
    public AimPathOfLightCamera()
    {
      this.InitializeComponent();
    }
  }
}

namespace Zenlelio.Micro.AIM.GUI
{
  using System.Windows;
  using System.Windows.Controls;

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

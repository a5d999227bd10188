namespace Zenlelio.Micro.AIM.GUI
{
  using System.Windows;
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for AimPathOfLightNDD.xaml
  /// </summary>
  public partial class AimPathOfLightNDD : UserControl
  {
    /// <summary>
    /// Builds the light-path view from its XAML; the markup holds all layout.
    /// </summary>
    public AimPathOfLightNDD()
    {
      this.InitializeComponent();
    }
  }
}

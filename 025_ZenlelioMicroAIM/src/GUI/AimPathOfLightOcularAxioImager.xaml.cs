/*
 * Code-behind with no logic beyond loading this user control's XAML content on construction.
 */
namespace Zenlelio.Micro.AIM.GUI
{
  using System.Windows;
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for AimPathOfLightOcularAxioImager.xaml
  /// </summary>
  public partial class AimPathOfLightOcularAxioImager : UserControl
  {
    public AimPathOfLightOcularAxioImager()
    {
      this.InitializeComponent();
    }
  }
}

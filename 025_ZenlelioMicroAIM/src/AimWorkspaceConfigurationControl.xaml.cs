/*
 * Code-behind whose only behavior is building this user control's XAML-defined content in its
 * constructor.
 */
namespace Zenlelio.Micro.AIM
{
  using System.Windows;
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for AimWorkspaceConfigurationControl.xaml
  /// </summary>
  public partial class AimWorkspaceConfigurationControl : UserControl
  {
    public AimWorkspaceConfigurationControl()
    {
      this.InitializeComponent();
    }
  }
}

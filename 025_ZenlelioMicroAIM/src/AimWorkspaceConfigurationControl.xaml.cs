namespace Zenlelio.Micro.AIM
{
  using System.Windows;
  using System.Windows.Controls;
  using Zenlelio.Micro.AIM.API.Datamodel.DocumentModule;
  using Zenlelio.Micro.AIM.API.Service;
  using Zenlelio.Micro.AIM.Resources;
  using Zenlelio.Micro.AIM.Resources.Language;
  using Zenlelio.Micro.AIM.Service;
  using Zenlelio.Micro.AIM.Service.ConfocalModule;

  /// <summary>
  /// Interaction logic for AimWorkspaceConfigurationControl.xaml
  /// </summary>
  public partial class AimWorkspaceConfigurationControl : UserControl
  {
    /// <summary>
    /// Builds the workspace configuration control from its XAML; its toolbar layout and bindings
    /// are all declared in the markup.
    /// </summary>
    public AimWorkspaceConfigurationControl()
    {
      this.InitializeComponent();
    }
  }
}

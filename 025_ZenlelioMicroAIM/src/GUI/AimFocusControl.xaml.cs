namespace Zenlelio.Micro.AIM.GUI
{
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Controls.Primitives;
  using Zenlelio.Micro.AIM.API.Datamodel;
  using Zenlelio.Micro.AIM.API.Device;
  using Zenlelio.Micro.AIM.API.View;
  using Zenlelio.Micro.AIM.Resources;
  using Zenlelio.Micro.AIM.Service;
  using Zenlelio.Micro.AIM.Service.Base;
  using Zenlelio.Micro.AIM.Service.ConfocalModule;
  using Zenlelio.Micro.AIM.Service.WorkflowModule;
  using Zenlelio.Micro.AIMControls;
  using Zenlelio.Micro.CLR;
  using Zenlelio.Micro.Controls;
  using DeviceInstance = Zenlelio.Micro.AIM.API.Device;
  using Zenlelio.Micro.AIM.Resources.Language;
  using Zenlelio.Micro.Resources.Icons;

  /// <summary>
  /// Interaction logic for AimFocusControl.xaml
  /// </summary>
  [ObbevikSupportsAdvancedMode(true)]
  [ObbevikSupportsInfo(false)]
  [ObbevikIcon(typeof(ToolheaderPosition))]
  public partial class AimFocusControl : UserControl
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="AimFocusControl"/> class.
    /// </summary>
    public AimFocusControl()
    {
      // Builds the focus panel. Its attributes turn on advanced mode, turn off info and set the
      // position toolheader icon; everything else comes from the XAML.
      this.InitializeComponent();
    }
  }
}

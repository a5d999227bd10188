/*
 * Shows the ApoTome panel. InitializeWindow creates the control and view model and attaches a new
 * ApoTomeHardware through the typed Attach. Only then does it call the base, which returns early
 * while the view model has no device.
 */
using Zenlelio.Micro.Devices.ApoTome.Controls;
using Zenlelio.Micro.Devices.ApoTome.ViewModels;
using Zenlelio.Micro.Devices.Windows;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.ApoTome.Windows
{
  [Window("ApoTome", false)]
  public class ApoTomePopup : DeviceElementWindow
  {
    public override void InitializeWindow()
    {
      this.Control = new ApoTomeControl();
      this.Control.Uid = "ApoTome_ApoTomePopup_WindowUid";
      this.ViewModel = new ApoTomeViewModel();
      this.Attach(new ApoTomeHardware());
      base.InitializeWindow();
    }

    public override void Attach(object data)
    {
      this.Attach<ApoTomeHardware>(data);
    }
  }
}

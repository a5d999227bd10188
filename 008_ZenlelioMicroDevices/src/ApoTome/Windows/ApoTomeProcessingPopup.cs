/*
 * Shows the ApoTome processing panel the same way as the hardware pop-up, pairing an
 * ApoTomeProcessingControl and its view model with a new ApoTomeProcessing object.
 */
using Zenlelio.Micro.Devices.ApoTome.Controls;
using Zenlelio.Micro.Devices.ApoTome.ViewModels;
using Zenlelio.Micro.Devices.Windows;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.ApoTome.Windows
{
  [Window("ApoTomeProcessing", false)]
  public class ApoTomeProcessingPopup : DeviceElementWindow
  {
    public override void InitializeWindow()
    {
      this.Control = new ApoTomeProcessingControl();
      this.Control.Uid = "ApoTomeProcessing_ApoTomeProcessingPopup_WindowUid";
      this.ViewModel = new ApoTomeProcessingViewModel();
      this.Attach(new ApoTomeProcessing());
      base.InitializeWindow();
    }

    /// <summary>
    /// Overriding Attach replaces the base version, which throws NotSupportedException.
    /// </summary>
    public override void Attach(object data)
    {
      this.Attach<ApoTomeProcessing>(data);
    }
  }
}

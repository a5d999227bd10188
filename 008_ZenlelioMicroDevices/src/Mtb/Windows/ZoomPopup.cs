/*
 * Builds the zoom popup window. InitializeWindow sets a servo stop control as the content and a
 * zoom view model, attaches a new Zoom component, and then runs the base initialization. Attach
 * sends any data through the generic Attach<Zoom>.
 */
namespace Zenlelio.Micro.Devices.Mtb.Windows {
  using Zenlelio.Micro;
  using Zenlelio.Micro.Devices;
  using Zenlelio.Micro.Devices.Windows;
  using Zenlelio.Micro.Devices.Mtb;
  using Zenlelio.Micro.Devices.Mtb.Controls;
  using Zenlelio.Micro.Reflection;
  using Zenlelio.Micro.Devices.Mtb.ViewModels;

  /// <summary> The Zoom Window. </summary>
  [Window("MTBZoom", false)]
  public class ZoomPopup : DeviceElementWindow {


    /// <see cref="IWindow.InitializeWindow" />
    public override void InitializeWindow() {
      Control = new ServoStopControl();
      Control.Uid = "ZoopPopup_ServoStopUid";
      ViewModel = new ZoomViewModel();

      Attach(new Zoom());

      // Base initialization runs last, after Control, ViewModel and the Zoom attachment have been
      // assigned.
      base.InitializeWindow();
    }

    /// <summary> 
    /// Attach a new <see cref="Zoom">Zoom</see> component to the PopUp
    /// </summary>
    /// <see cref="Zenlelio.Micro.Devices.Windows.IDeviceWindow.Attach" />
    public override void Attach(object data) {
      Attach<Zoom>(data);    
    }
  }
}

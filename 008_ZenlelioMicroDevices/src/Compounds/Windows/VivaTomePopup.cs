/*
 * Builds the popup for a VivaTome device. InitializeWindow creates the control and a composite
 * view model, and wires four sub-device view models to newly created devices. It then attaches a
 * VivaTomeHardware instance and fills the window's data context, name, content, headline,
 * advanced-mode switch, manual warning and icon from that view model. Attach passes any attached
 * data to the generic attach for VivaTomeHardware.
 */
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Devices.Mtb.ViewModels;
using Zenlelio.Micro.Devices.VivaTome;
using Zenlelio.Micro.Devices.Compounds.ViewModels;

namespace Zenlelio.Micro.Devices.Compounds.Windows
{
  using System.Windows;
  using Zenlelio.Micro.Reflection;
  using Zenlelio.Micro.Devices.Compounds.Controls;
  using Zenlelio.Micro.Devices.Windows;

  /// <summary>
  /// Popup window for the VivaTome device
  /// </summary>
  [Window("VivaTome", false)]
  public class VivaTomePopup : DeviceElementWindow
  {
    /// <summary>
    /// Called after software components have been attached to initialize the window
    /// </summary>
    public override void InitializeWindow()
    {
      this.Control = new VivaTomeControl();
      var viewModel = new VivaTomeViewModel();
      // Each sub-device follows the same order: create its view model and device, call
      // ConnectComplete on the device, hand the device to the view model, then store the view
      // model on the composite one.
      var shutterViewModel = new VivaTomeShutterViewModel();
      var vivaTomeShutter = new VivaTomeShutter();
      vivaTomeShutter.ConnectComplete();
      shutterViewModel.Device = vivaTomeShutter;
      viewModel.Shutter = shutterViewModel;
      var gridChangerViewModel = new VivaTomeGridChangerViewModel();
      var vivaTomeGridChanger = new VivaTomeGridChanger();
      vivaTomeGridChanger.ConnectComplete();
      gridChangerViewModel.Device = vivaTomeGridChanger;
      viewModel.GridChanger = gridChangerViewModel;
      var filterChangerViewModel = new VivaTomeFilterChangerViewModel();
      var vivaTomeFilterChanger = new VivaTomeFilterChanger();
      vivaTomeFilterChanger.ConnectComplete();
      filterChangerViewModel.Device = vivaTomeFilterChanger;
      viewModel.FilterChanger = filterChangerViewModel;
      var hxp120ShutterViewModel = new HXP120ShutterViewModel();
      var hxp120Shutter = new HXP120Shutter();
      hxp120Shutter.ConnectComplete();
      hxp120ShutterViewModel.Device = hxp120Shutter;
      viewModel.HXP120Shutter = hxp120ShutterViewModel;
      this.ViewModel = viewModel;
      // Attach is virtual, so this call goes through the override below to
      // Attach<VivaTomeHardware>, and ViewModel.Device is read only after it returns.
      this.Attach(new VivaTomeHardware());
      this.DataContext = ViewModel;
      this.Name = ViewModel.Device.ComponentId.Id;
      this.Content = Control;
      // Set the description
      this.Description = ViewModel.LightPathButtonInformation.PopupHeadline;
      // Set up the Advanced Mode switch
      this.AdvancedModeVisibility = ViewModel.LightPathButtonInformation.AdvancedModeVisibility;
      this.IsManualWarningShown = ViewModel.LightPathButtonInformation.ShowManualWarningMessage;
      // The icon is set only when at least one exists; with zero icons, IconSource keeps its
      // previous value.
      if (ViewModel.LightPathButtonInformation.GetIconCount() > 0)
      {
        this.IconSource = ViewModel.LightPathButtonInformation.GetIcon(0);
      }
    }

    /// <summary>
    /// Attach all software components to the window which are needed to build the view
    /// </summary>
    /// <param name="data">data as parameter</param>
    public override void Attach(object data)
    {
      // Forwards the data unchanged, typed as VivaTomeHardware, to the generic Attach.
      this.Attach<VivaTomeHardware>(data);
    }
  }
}

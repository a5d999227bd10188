/*
 * Hosts a device panel in a pop-up window. A subclass first sets the control and a light-path
 * device view model. InitializeWindow then makes the view model the data context, names the window
 * after the device's component id, and copies the headline, advanced-mode visibility,
 * manual-warning flag and first icon from the button information. SetDeviceDependentVisuals
 * refreshes the status symbols from the device configuration when it changes. Closing releases
 * everything: the handler is removed, the device is disconnected, the view model is disposed, and
 * the control and content are cleared.
 */
using Zenlelio.Micro.CoreControls;
using System;

namespace Zenlelio.Micro.Devices.Windows
{
  public class DeviceElementWindow : ElementWindow
  {
    private System.Windows.Controls.Control control;
    private Micro.Devices.ViewModels.LightPathDeviceViewModel viewModel;

    protected System.Windows.Controls.Control Control
    {
      get
      {
        return this.control;
      }
      set
      {
        this.control = value;
      }
    }

    protected Micro.Devices.ViewModels.LightPathDeviceViewModel ViewModel
    {
      get
      {
        return this.viewModel;
      }
      set
      {
        this.viewModel = value;
      }
    }

    public override void InitializeWindow()
    {
      // Without a view model and device this returns before base.InitializeWindow, so subclasses
      // must set both first; the control must be set too, since its Uid is assigned unchecked.
      if (this.viewModel == null || this.viewModel.Device == null)
        return;
      this.DataContext = this.viewModel;
      // A component id "X" gives the window Uid "DeviceElement_X_WindowUid" and the content Uid
      // "DeviceElement_X_ContentUid".
      this.Name = this.ViewModel.Device.ComponentId.Id;
      this.Uid = "DeviceElement_" + this.Name + "_WindowUid";
      this.control.Uid = "DeviceElement_" + this.Name + "_ContentUid";
      this.Content = this.control;
      this.Description = this.viewModel.LightPathButtonInformation.PopupHeadline;
      this.AdvancedModeVisibility = this.viewModel.LightPathButtonInformation.AdvancedModeVisibility;
      this.IsManualWarningShown = this.viewModel.LightPathButtonInformation.ShowManualWarningMessage;
      // Only the first icon is used; with no icons IconSource is left as it was.
      if (this.viewModel.LightPathButtonInformation.GetIconCount() > 0)
        this.IconSource = this.viewModel.LightPathButtonInformation.GetIcon(0);
      base.InitializeWindow();
    }

    /// <summary>
    /// Subclasses that call Attach must override it, because these base versions throw
    /// NotSupportedException.
    /// </summary>
    public virtual void Attach(object data)
    {
      throw new NotSupportedException();
    }

    public virtual void Detach()
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Shows the device given as data, which must be a T: the window leaves the previous device's
    /// ConfigurationChanged, connects the new device and hands it to the view model.
    /// </summary>
    protected void Attach<T>(object data) where T : Device
    {
      T device = data as T;
      if (device == null)
        throw new InvalidOperationException("The given object " + data + " is not of the correct type needed for this window.");
      if (this.viewModel == null)
        return;
      if (this.viewModel.Device != null)
        this.viewModel.Device.ConfigurationChanged -= new EventHandler<EventArgs>(this.Device_ConfigurationChanged);
      device.ConnectComplete();
      device.ConfigurationChanged += new EventHandler<EventArgs>(this.Device_ConfigurationChanged);
      this.viewModel.Device = (Device) device;
      this.SetDeviceDependentVisuals();
    }

    protected virtual void SetDeviceDependentVisuals()
    {
      if (this.ViewModel == null || this.ViewModel.Device == null || this.ViewModel.Device.Configuration == null)
        return;
      this.Description = this.viewModel.LightPathButtonInformation.PopupHeadline;
      this.ShowIVDDWarningMessage = this.viewModel.LightPathButtonInformation.ShowIVDDWarningMessage;
      // An unencoded motorization shows the manual warning and symbol, and an encoded one shows
      // the encoded symbol; any other mode clears all three.
      bool isUnencoded = this.ViewModel.Device.Configuration.Motorization == DeviceConfiguration.MotorizationMode.Unencoded;
      this.IsManualWarningShown = isUnencoded;
      this.IsManualSymbolShown = isUnencoded;
      bool isEncoded = this.ViewModel.Device.Configuration.Motorization == DeviceConfiguration.MotorizationMode.Encoded;
      this.IsEncodedSymbolShown = isEncoded;
      bool isBroken = this.ViewModel.Device.Configuration.IsBroken;
      this.IsBrokenSymbolShown = isBroken;
      // The warning symbol stays live through a binding to the view model's IsWarningShown rather
      // than a one-time copy.
      System.Windows.Data.Binding binding = new System.Windows.Data.Binding();
      binding.Source = this.ViewModel;
      binding.Path = new System.Windows.PropertyPath("IsWarningShown", new object[0]);
      this.SetBinding(ElementWindow.IsWarningSymbolShownProperty, binding);
    }

    protected override void OnClosed(EventArgs e)
    {
      base.OnClosed(e);
      if (this.viewModel != null)
      {
        if (this.viewModel.Device != null)
        {
          // Removing the handler stops the device from keeping a reference to this closed window.
          this.viewModel.Device.ConfigurationChanged -= new EventHandler<EventArgs>(this.Device_ConfigurationChanged);
          this.viewModel.Device.Disconnect();
        }
        this.viewModel.Dispose();
        this.viewModel = null;
      }
      if (this.control != null)
      {
        this.control.DataContext = null;
        this.control = null;
      }
      this.Content = null;
    }

    protected virtual void Device_ConfigurationChanged(object sender, EventArgs e)
    {
      this.SetDeviceDependentVisuals();
    }
  }
}

/*
 * Drives a light source with an excitation filter wheel, a transmission filter wheel and a
 * shutter. It is registered both as a device view model and as a direct-device plug-in. Filter
 * selections made in the UI write a position name and number to the device and apply them. When
 * the device reports new actual positions, the cached selections are refreshed from it without
 * reapplying. The IDirectDevice members activate and connect the device, list it once among the
 * direct devices, add it to a HardwareSetting's forced-activated set, and open or close its
 * shutter depending on which direct device is selected. ControlTemplate builds the popup's
 * DataTemplate on first use.
 */
namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Data;
  using Zenlelio.Micro.Devices.Mtb.Controls;
  using Zenlelio.Micro.Devices.ViewModels;
  using Zenlelio.Micro.Reflection;

  /// <summary>
  /// Represent a SutterLambdaDG device
  /// </summary>
  [DeviceViewModel("MTBRLSutterLambdaDGController")]
  [PlugIn("DirectDevice", "MTBRLSutterLambdaDGController")]
  public class SutterLambdaDGViewModel : LightPathDeviceViewModel, IDirectDevice, INotifyPropertyChanged
  {
    #region Fields
    /// <summary>
    /// Contains the Control objects of the SutterLambdaDG group.
    /// </summary>
    private DataTemplate controlTemplate;

    /// <summary>
    /// Object member field for property SelectedExcitationFilterItem.
    /// </summary>
    private ChangerElementConfiguration selectedExcitationFilterItem;

    /// <summary>
    /// Object member field for property SelectedTransmissionFilterItem.
    /// </summary>
    private ChangerElementConfiguration selectedTransmissionFilterItem;
    #endregion

    #region Public Properties
    
    /// <summary>
    /// Underlying SutterLambdaDG device.
    /// </summary>
    public new SutterLambdaDG Device
    {
      get
      {
        return (SutterLambdaDG)base.Device;
      }

      set
      {
        base.Device = value;
      }
    }

    /// <summary>
    /// Gets the underlying SutterLambdaDG configuration.
    /// </summary>
    public SutterLambdaDGConfiguration Configuration
    {
      get
      {
        // There is no null check here; Header is the only property that handles a missing device.
        return this.Device.Configuration;
      }
    }

    /// <summary>
    /// Gets the device header.
    /// </summary>
    public override string Header
    {
      get
      {
        // With a device, the configured name is shown; otherwise a fixed literal is used.
        if (this.Device != null)
        {
          return this.Device.Configuration.Name;
        }

        return "Sutter Lambda DG";
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether IsTurboBlanking is enabled.
    /// </summary>
    public bool IsTurboBlanking
    {
      get
      {
        return this.Device.IsTurboBlanking;
      }

      set
      {
        // Compares with the commanded value rather than ActualIsTurboBlanking, so only a real
        // change applies the device.
        if (this.Device.IsTurboBlanking != value)
        {
          this.Device.IsTurboBlanking = value;
          this.ApplyDevice();
        }
      }
    }

    /// <summary>
    /// Gets a value indicating whether IsTurboBlanking is enabled.
    /// </summary>
    public bool ActualIsTurboBlanking
    {
      get
      {
        return this.Device.ActualIsTurboBlanking;
      }
    }

    /// <summary>
    /// Gets or sets the currently selected ChangerElementConfiguration item of the SutterLambdaDG excitation filter wheel
    /// </summary>
    public ChangerElementConfiguration SelectedExcitationFilterItem
    {
      get
      {
        return this.selectedExcitationFilterItem;
      }

      set
      {
        // A null assignment is ignored, which leaves both the cached item and the device target
        // unchanged. The name is written before the position, and a single apply follows. There is
        // no equality check, so selecting the same item again applies it again.
        if (value != null)
        {
          this.selectedExcitationFilterItem = value;
          this.Device.ExcitationPositionName = value.UniqueName;
          this.Device.ExcitationPosition = value.Position;
          this.ApplyDevice();
        }
      }
    }

    /// <summary>
    /// Gets or sets the currently selected ChangerElementConfiguration item of the SutterLambdaDG transmission filter wheel
    /// </summary>
    public ChangerElementConfiguration SelectedTransmissionFilterItem
    {
      get
      {
        return this.selectedTransmissionFilterItem;
      }

      set
      {
        // Same rules as the excitation wheel: null is ignored, and every non-null assignment
        // applies.
        if (value != null)
        {
          this.selectedTransmissionFilterItem = value;
          this.Device.TransmissionPositionName = value.UniqueName;
          this.Device.TransmissionPosition = value.Position;
          this.ApplyDevice();
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether IsClosed is enabled.
    /// </summary>
    public bool IsClosed
    {
      get
      {
        return this.Device.IsClosed;
      }

      set
      {
        // Commanded shutter state; ActualIsClosed reports what the device last read back.
        if (this.Device.IsClosed != value)
        {
          this.Device.IsClosed = value;
          this.ApplyDevice();
        }
      }
    }

    /// <summary>
    /// Gets a value indicating whether IsClosed is enabled.
    /// </summary>
    public bool ActualIsClosed
    {
      get
      {
        return this.Device.ActualIsClosed;
      }
    }
    #endregion

    #region IDirectDevice Members
    /// <summary>
    /// Gets the device display name.
    /// </summary>
    public string DirectDeviceDisplayName
    {
      get
      {
        return Localizer.Instance.GetGroupedString("MultiTrackControl", "DirectDeviceSutterLambdaDG", "Sutter Lambda DG");
      }
    }

    /// <summary>
    /// Gets the device ComponentId.
    /// </summary>
    public ComponentId DirectDeviceId
    {
      get
      {
        // This id is compared with selectedDirectDevice in FillForcedActivatedDevices and
        // AdaptDeviceManager, and it is used as the list key in AddToDirectDevices.
        return Zenlelio.Micro.Devices.ComponentIds.SutterLambdaDG;
      }
    }

    /// <summary>
    /// Gets the control template.
    /// </summary>
    public DataTemplate ControlTemplate
    {
      get
      {
        // Built once and reused for the lifetime of this view model.
        if (this.controlTemplate == null)
        {
          this.controlTemplate = this.CreateControlTemplate();
        }

        return this.controlTemplate;
      }
    }

    /// <summary>
    /// Create a SutterLambdaDG device, activate it and join it in Zenlelio.Micro.Devices.
    /// </summary>
    /// <param name="deviceManager">Hardware settings for this view model</param>
    /// <param name="setSelectedDirectDevice">Action handler to set the direct device in selection DirectDeviceViewModel</param>
    /// <returns>
    /// A value if SutterLambdaDG device could be created and activated.
    /// </returns>
    public bool ActivateDirectDevice(IDeviceManager deviceManager, Action<ComponentId> setSelectedDirectDevice)
    {
      // An existing device is reused. In either case it is activated, disconnected and its
      // parameters reset before any reconnect.
      if (this.Device == null)
      {
        this.Device = new SutterLambdaDG();
      }

      this.Device.IsActivated = true;
      this.Device.Disconnect();

      this.Device.ResetParameters();

      var deviceAdded = false;

      // Connects only if the microscope reports this device's primary component and a manager is
      // given, then refreshes all bindings. Otherwise Device becomes null, and members that
      // dereference it without a check, such as IsClosed and AdaptDeviceManager, must not run
      // until a later activation succeeds.
      if (Microscope.Instance != null && 
        Microscope.Instance.HasDevice(this.Device.ComponentId.Primary) &&
        deviceManager != null)
      {
        deviceAdded = true;

        this.Device.ConnectComplete(deviceManager);
        this.RaiseAllPropertiesChanged();
      }
      else
      {
        this.Device = null;
      }

      return deviceAdded;
    }

    /// <summary>
    /// Adds the ViewModel to direct devices if needed by other device. Put a
    /// reference to yourself in the collection.
    /// </summary>
    /// <param name="directDevices">
    /// A collection of already known direct devices.
    /// </param>
    public void AddToDirectDevices(MetadataListItemCollection directDevices)
    {
      // An entry is added only if none exists for this id, so repeated calls do not create
      // duplicates.
      if (directDevices.GetAtValue(this.DirectDeviceId) == null)
      {
        directDevices.Add(new MetadataListItem(this.DirectDeviceId, this.DirectDeviceDisplayName));
      }
    }

    /// <summary>
    /// Fills the forced activated devices with all compatible direct devices.
    /// </summary>
    /// <param name="selectedDirectDevice">The selected direct device.</param>
    /// <param name="deviceManager">The device manager of the microscope.</param>
    /// <param name="otherDirectDevices">Contains all known direct devices.</param>
    public void FillForcedActivatedDevices(ComponentId selectedDirectDevice, IDeviceManager deviceManager, List<IDirectDevice> otherDirectDevices)
    {
      var hardwareSetting = deviceManager as HardwareSetting;

      // Only a HardwareSetting holds a forced-activated list; any other manager leaves this method
      // with nothing to do.
      if (hardwareSetting == null)
      {
        return;
      }

      if (selectedDirectDevice == this.DirectDeviceId)
      {
        // The id is added at most once. It is never removed here when another device is selected.
        if(! hardwareSetting.ForcedActivatedDevices.Contains(this.DirectDeviceId))
        {
          hardwareSetting.ForcedActivatedDevices.Add(this.DirectDeviceId);
        }
      }
    }

    /// <summary>
    /// Adapts the device manager for interactive LightPath control. 
    /// Activates theViewModel if it is the select one. Deactivate the ViewModel if not. 
    /// </summary>
    /// <param name="selectedDirectDevice">The selected direct device.</param>
    /// <param name="deviceManager">The device manager of the microscope.</param>
    /// <param name="otherDirectDevices">Contains all known direct devices.</param>
    public void AdaptDeviceManager(ComponentId selectedDirectDevice, IDeviceManager deviceManager, List<IDirectDevice> otherDirectDevices)
    {
      // The "Standard" selection leaves activation and the shutter as they are.
      if (selectedDirectDevice.Id == "Standard")
      {
        return;
      }

      // The selected device is force-activated and its shutter opened. Any other selection
      // deactivates it and closes the shutter. Each branch applies at once, bypassing ApplyDevice,
      // and needs Device to be non-null.
      if (selectedDirectDevice == this.DirectDeviceId)
      {
        this.IsActivationForced = true;
        this.IsActivated = true;
        this.Device.IsClosed = false;
        this.Device.Apply();
      }
      else
      {
        this.IsActivationForced = false; 
        this.IsActivated = false;
        this.Device.IsClosed = true;
        this.Device.Apply();
      }
    }
    #endregion

    #region Methods
    /// <summary>
    /// Invoked when the device changed.
    /// </summary>
    protected override void OnDeviceChanged()
    {
      base.OnDeviceChanged();

      // After the base update, the cached filter selections are synchronized with the new device.
      this.SetSelectedFilterItems();
    }

    /// <summary>
    /// Invoked when device properties changed.
    ///   Contains special notifications for SutterLambdaDG.
    /// </summary>
    /// <param name="sender">The sender object.</param>
    /// <param name="e">The property change event arguments.</param>
    protected override void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      base.Device_PropertyChanged(sender, e);

      // A new actual wheel position refreshes only the matching cached selection; a Configuration
      // change refreshes both.
      if (e.PropertyName.Equals("ExcitationActualPosition", StringComparison.Ordinal))
      {
        this.SetSelectedExcitationFilterItem();
      }
      else if (e.PropertyName.Equals("TransmissionActualPosition", StringComparison.Ordinal))
      {
        this.SetSelectedTransmissionFilterItem();
      }
      else if (e.PropertyName.Equals("Configuration", StringComparison.Ordinal))
      {
        this.SetSelectedFilterItems();
      }
    }

    /// <summary>
    /// Prepares the LightPathButton information.
    /// </summary>
    protected override void InitializeLightPathButtonInformation()
    {
      this.LightPathButtonInformation.AdvancedModeVisibility = System.Windows.Visibility.Collapsed;
      this.LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.Popup;
      // Shown as a popup with the advanced mode collapsed.
      this.LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.SutterLambdaDGControl";
      this.LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightDG4");
      this.LightPathButtonInformation.PopupHeadline = "Sutter Lambda DG";
    }

    /// <summary>
    /// Sets the selected filter items.
    /// </summary>
    private void SetSelectedFilterItems()
    {
      this.SetSelectedExcitationFilterItem();
      this.SetSelectedTransmissionFilterItem();
    }

    /// <summary>
    /// Sets the selected excitation filter item.
    /// </summary>
    private void SetSelectedExcitationFilterItem()
    {
      if (this.Device == null)
      {
        return;
      }

      // Writes the field rather than the setter, so synchronizing from the device neither sets a
      // new target nor applies one. The notification only updates the bindings.
      this.selectedExcitationFilterItem = this.Device.GetCurrentExcitationFilterItem();
      this.OnPropertyChanged("SelectedExcitationFilterItem");
    }

    /// <summary>
    /// Sets the selected transmission filter item.
    /// </summary>
    private void SetSelectedTransmissionFilterItem()
    {
      if (this.Device == null)
      {
        return;
      }

      // Same direct field write as for excitation, which avoids an apply when reading back the
      // transmission position.
      this.selectedTransmissionFilterItem = this.Device.GetCurrentTransmissionFilterItem();
      this.OnPropertyChanged("SelectedTransmissionFilterItem");
    }

    /// <summary>
    /// Constructs the DataTemplate.
    /// </summary>
    /// <returns>
    /// The SutterLambdaDG DataTemplate for the direct device selection popup
    /// </returns>
    private DataTemplate CreateControlTemplate()
    {
      var testIocsl = new FrameworkElementFactory(typeof(SutterLambdaDGControl));
      // DataContext is fixed to this instance, so the control binds to this view model whatever
      // data item the template receives. The control's enabled state follows IsAlive.
      testIocsl.SetValue(FrameworkElement.DataContextProperty, this);
      testIocsl.SetBinding(UIElement.IsEnabledProperty, new Binding("IsAlive"));

      // The shutter part of the control is hidden in this popup.
      testIocsl.SetValue(SutterLambdaDGControl.ShutterVisibilityProperty, Visibility.Collapsed);

      // ShowOnDisabled lets the warning tooltip appear while the IsAlive binding keeps the control
      // disabled.
      testIocsl.SetValue(ToolTipService.ShowOnDisabledProperty, true);
      testIocsl.SetValue(FrameworkElement.ToolTipProperty, Localizer.Instance.GetGroupedString("MultiTrackControl", "NoSutterLambdaDGWarning", "No Sutter Lambda DG device available!"));

      // Whether the tooltip is enabled is bound to IsAlive through the InvertBool converter.
      var binding = new Binding("IsAlive");
      binding.Converter = Zenlelio.Micro.CoreControls.ValueConverters.InvertBool;
      testIocsl.SetBinding(ToolTipService.IsEnabledProperty, binding);

      // DataType ties the template to this view-model type.
      var template = new DataTemplate { DataType = typeof(SutterLambdaDGViewModel), VisualTree = testIocsl };

      return template;
    }
    #endregion
  }
}

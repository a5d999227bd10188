/*
 * Exposes the HXP120CAN lamp as a selectable direct device on the light path. AddToDirectDevices
 * puts it into the selection list once. When it is the selected source, FillForcedActivatedDevices
 * records it as force-activated in a HardwareSetting, and AdaptDeviceManager then switches its
 * activation on or off to match the selection. ActivateDirectDevice connects the underlying device
 * and keeps it only when the microscope reports that component; otherwise Device ends up null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Devices.Compounds;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Devices.Mtb.Controls;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
  [DeviceViewModel("MTBOtherLamp_MTBHXP120Shutter")]
  [PlugIn("DirectDevice", "MTBOtherLamp_MTBHXP120Shutter")]
  public class HXP120CANViewModel : LightPathDeviceViewModel, IDirectDevice, INotifyPropertyChanged
  {
    #region IDirectDevice Members

    public string DirectDeviceDisplayName
    {
      get { return Localizer.Instance.GetGroupedString("MultiTrackControl", "DirectDeviceHXP", "HXP"); }
    }

    public ComponentId DirectDeviceId
    {
        get { return ComponentIds.HXP120CAN; }
    }

    private DataTemplate controlTemplate;

    /// <summary>
    /// Built on first read and cached, so every later read returns the same template instance.
    /// </summary>
    public DataTemplate ControlTemplate
    {
      get
      {
        if (controlTemplate == null)
        {
          controlTemplate = CreateControlTemplate();
        }
        return controlTemplate;
      }
    }

    /// <summary>
    /// Returns true only when a microscope instance exists, it reports the device's primary
    /// component and a device manager is given. The device is activated, disconnected and reset
    /// before ConnectComplete, so a reused instance is reconnected from reset parameters.
    /// </summary>
    public bool ActivateDirectDevice(IDeviceManager deviceManager, Action<ComponentId> setSelectedDirectDevice)
    {
      if (Device == null)
      {
        Device = new HXP120CAN();
      }
      Device.IsActivated = true;
      Device.Disconnect();
      Device.ResetParameters();
      bool result = false;
      if (Microscope.Instance != null && Microscope.Instance.HasDevice(Device.ComponentId.Primary) && deviceManager != null)
      {
        result = true;
        Device.ConnectComplete(deviceManager);
        // Bindings re-read every property now that the connected device is in place.
        RaiseAllPropertiesChanged();
      }
      else
      {
        // Clearing the device makes the next call build a fresh HXP120CAN instance.
        Device = null;
      }
      return result;
    }

    public void AddToDirectDevices(MetadataListItemCollection directDevices)
    {
      // The lookup keeps the entry unique when this runs more than once. If this lamp is the one
      // attached to the Colibri, it is listed under the Colibri External label instead of its own
      // name.
      if (directDevices.GetAtValue(DirectDeviceId) == null)
      {
          if (DirectDeviceId == LampHelper.Instance.ColibriAttachedLamp)
        {
            directDevices.Add(new MetadataListItem(DirectDeviceId, Localizer.Instance.GetGroupedString("MultiTrackControl", "DirectDeviceColibriExternal", "Colibri External")));
        }
        else
        {
          directDevices.Add(new MetadataListItem(DirectDeviceId, DirectDeviceDisplayName));
        }
      }
    }

    public void FillForcedActivatedDevices(ComponentId selectedDirectDevice, IDeviceManager deviceManager, List<IDirectDevice> otherDirectDevices)
    {
        // Only a HardwareSetting holds the forced list, so any other manager, or null, leaves
        // everything unchanged.
        var hardwareSetting = deviceManager as HardwareSetting;
        if (hardwareSetting == null)
        {
            return;
        }
      if (selectedDirectDevice == DirectDeviceId && !hardwareSetting.ForcedActivatedDevices.Contains(DirectDeviceId))
      {
        hardwareSetting.ForcedActivatedDevices.Add(DirectDeviceId);
      }
    }

    public void AdaptDeviceManager(ComponentId selectedDirectDevice, IDeviceManager deviceManager, List<IDirectDevice> otherDirectDevices)
    {
      // A Standard selection leaves the current activation untouched; any other selection
      // activates this lamp only when it is the chosen source.
      if (selectedDirectDevice.Id == "Standard")
      {
        return;
      }
      if (selectedDirectDevice == DirectDeviceId)
      {
        IsActivationForced = true;
        IsActivated = true;
      }
      else
      {
        IsActivationForced = false;
        IsActivated = false;
      } 
    }
    #endregion
    #region LightPathDeviceViewModel overrides

    protected override void InitializeLightPathButtonInformation()
    {
      base.InitializeLightPathButtonInformation();
      LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightLampColdLight");
      LightPathButtonInformation.PopupHeadline = "HXP120CAN";
    }

    #endregion
    #region Private Methods

    private DataTemplate CreateControlTemplate()
    {
      return new DataTemplate
      {
        DataType = typeof(HXP120ShutterViewModel),
      };
    }
    #endregion
  }
}

/*
 * Exposes the HXP120 shutter as a direct device that follows whichever light source is selected.
 * It is force-activated and opened when the shutter itself, the HXP120CAN or the HXP120V lamp is
 * chosen. When the shutter sits after the Colibri, it also follows the Colibri and its attached
 * lamp. Choosing the Colibri itself in that arrangement keeps the shutter active but closed, and
 * any other non-Standard source deactivates and closes it. FillForcedActivatedDevices and
 * AdaptDeviceManager test the same condition, so the forced list and the shutter state agree.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Devices.Mtb.Controls;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices.ViewModels;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
  [DeviceViewModel("MTBHXP120Shutter")]
  [PlugIn("DirectDevice", "MTBHXP120Shutter")]
  public class HXP120ShutterViewModel : LightShutterViewModel, IDirectDevice, INotifyPropertyChanged
  {
    #region IDirectDevice Members

    public string DirectDeviceDisplayName
    {
      get { return Localizer.Instance.GetGroupedString("MultiTrackControl", "DirectDeviceHXP", "HXP"); }
    }

    public ComponentId DirectDeviceId
    {
        get { return ComponentIds.HXP120Shutter; }
    }

    private DataTemplate controlTemplate;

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
    /// Same sequence as the lamp view models: the device is activated, disconnected and reset, then
    /// connected only when the microscope reports its primary component and a manager is given. On
    /// failure, Device is cleared and false is returned, so the next call creates a new
    /// HXP120Shutter.
    /// </summary>
    public bool ActivateDirectDevice(IDeviceManager deviceManager, Action<ComponentId> setSelectedDirectDevice)
    {
      if (Device == null)
      {
        Device = new HXP120Shutter();
      }
        ((Device)Device).IsActivated = true;
        ((Device)Device).Disconnect();
        ((Device)Device).ResetParameters();
      bool result = false;
      if (Microscope.Instance != null && Microscope.Instance.HasDevice(((Device)Device).ComponentId.Primary) && deviceManager != null)
      {
        result = true;
          ((Device)Device).ConnectComplete(deviceManager);
        RaiseAllPropertiesChanged();
      }
      else
      {
        Device = null;
      }
      return result;
    }

    public void AddToDirectDevices(MetadataListItemCollection directDevices)
    {
    }

    public void FillForcedActivatedDevices(ComponentId selectedDirectDevice, IDeviceManager deviceManager, List<IDirectDevice> otherDirectDevices)
    {
        var hardwareSetting = deviceManager as HardwareSetting;
        if (hardwareSetting == null)
        {
            return;
        }
      // This condition must stay in step with the test in AdaptDeviceManager; otherwise the
      // shutter could be listed as forced while being deactivated, or the reverse.
      if (selectedDirectDevice == DirectDeviceId ||
        (selectedDirectDevice == ComponentIds.HXP120CAN || selectedDirectDevice == ComponentIds.HXP120V) ||
        (LampHelper.Instance.IsHXP120ShutterAfterColibri && (selectedDirectDevice == ComponentIds.Colibri || selectedDirectDevice == LampHelper.Instance.ColibriAttachedLamp)))
      {
        if (!hardwareSetting.ForcedActivatedDevices.Contains(DirectDeviceId))
        {
          hardwareSetting.ForcedActivatedDevices.Add(DirectDeviceId);
        }
      }
    }

    public void AdaptDeviceManager(ComponentId selectedDirectDevice, IDeviceManager deviceManager, List<IDirectDevice> otherDirectDevices)
    {
      // lamp control fits always
      if (selectedDirectDevice.Id == "Standard") 
      {
        return;
      }

      if (selectedDirectDevice == DirectDeviceId ||
          (selectedDirectDevice == ComponentIds.HXP120CAN || selectedDirectDevice == ComponentIds.HXP120V) ||
          (LampHelper.Instance.IsHXP120ShutterAfterColibri && (selectedDirectDevice == ComponentIds.Colibri || selectedDirectDevice == LampHelper.Instance.ColibriAttachedLamp)))          // other device control
      {
        IsActivationForced = true;
        IsActivated = true;
        // shutter behaviour
        if (selectedDirectDevice == ComponentIds.Colibri && LampHelper.Instance.IsHXP120ShutterAfterColibri)
        {
          Device.IsClosed = true;
        }
        else
        {
          Device.IsClosed = false;
        }
        ((Device)Device).Apply();
      }
      else
      {
        IsActivationForced = false;
        IsActivated = false;
        // Any other non-Standard selection leaves the shutter closed as well as deactivated.
        Device.IsClosed = true;
        ((Device)Device).Apply();
      } 
    }
    #endregion

    #region LightPathDeviceViewModel overrides

    protected override void InitializeLightPathButtonInformation()
    {
      base.InitializeLightPathButtonInformation();
      LightPathButtonInformation.PopupHeadline = "HXP120 Shutter";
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

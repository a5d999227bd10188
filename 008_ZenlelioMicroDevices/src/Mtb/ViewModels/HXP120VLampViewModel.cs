/*
 * Exposes the HXP120V lamp as a selectable direct device and supplies the lamp control shown for
 * it. Registration, forced activation and activation switching follow the selected source in the
 * same way as the other HXP view models, keyed on the HXP120V component id. The control template
 * binds a LampControl to this view model and disables it while IsAlive is false. While IsAlive is
 * false it also shows a warning tool tip.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Devices.Mtb.Controls;
using Zenlelio.Micro.Reflection;



namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
  [PlugIn("DirectDevice", "MTBHXPLamp")]
  [DeviceViewModel("MTBHXPLamp")]
  public class HXP120VLampViewModel : LampViewModel, IDirectDevice, INotifyPropertyChanged
  {
    #region IDirectDevice Members

    public string DirectDeviceDisplayName
    {
      get { return Localizer.Instance.GetGroupedString("MultiTrackControl", "DirectDeviceHXP120V", "HXP 120 V"); }
    }

    public ComponentId DirectDeviceId
    {
        get { return ComponentIds.HXP120V; }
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
    /// Returns true only when a microscope instance exists, it reports this lamp's primary
    /// component and a manager is given. Otherwise Device is set to null, so the next call creates
    /// a new HXP120VLamp after the activate, disconnect and reset steps.
    /// </summary>
    public bool ActivateDirectDevice(IDeviceManager deviceManager, Action<ComponentId> setSelectedDirectDevice)
    {
      if (Device == null)
      {
        Device = new HXP120VLamp();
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
      // Adds the lamp only once. When it is the lamp attached to the Colibri, it appears under the
      // Colibri External label instead of its own name.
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
        var hardwareSetting = deviceManager as HardwareSetting;
        if (hardwareSetting == null)
        {
            return;
        }
      // Only the selected lamp is added, and the Contains check keeps repeated calls from
      // duplicating it in the forced list.
      if (selectedDirectDevice == DirectDeviceId && !hardwareSetting.ForcedActivatedDevices.Contains(DirectDeviceId))
      {
        hardwareSetting.ForcedActivatedDevices.Add(DirectDeviceId);
      }
    }

    public void AdaptDeviceManager(ComponentId selectedDirectDevice, IDeviceManager deviceManager, List<IDirectDevice> otherDirectDevices)
    {
      if (selectedDirectDevice.Id == "Standard") // lamp control fits always
      {
        return;
      }
      // Any non-Standard source other than this lamp switches it off and clears forced activation.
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
      LightPathButtonInformation.PopupHeadline = "HXP120 V";
    }

    #endregion
    #region Private Methods

    private DataTemplate CreateControlTemplate()
    {
      // The template holds one control whose data context is fixed to this view model, so the
      // IsAlive bindings below, which name no source, resolve against this instance.
      FrameworkElementFactory factory = new FrameworkElementFactory(typeof(LampControl));
      factory.SetValue(FrameworkElement.DataContextProperty, this);
      factory.SetBinding(UIElement.IsEnabledProperty, new Binding
      {
        Path = new PropertyPath("IsAlive"),
      });

      // WPF does not show tool tips on disabled elements by default. This setting is needed
      // because the control is disabled exactly when the warning applies.
      factory.SetValue(ToolTipService.ShowOnDisabledProperty, true);
      factory.SetValue(FrameworkElement.ToolTipProperty, Localizer.Instance.GetGroupedString("MultiTrackControl", "NoHXP120VWarning", "No HXP120 V device available!"));
      Binding toolTipVisibilityBinding = new Binding("IsAlive");
      // Inverting IsAlive enables the warning only while the lamp is not alive; for example,
      // IsAlive false gives tool tip enabled true.
      toolTipVisibilityBinding.Converter = ValueConverters.InvertBool;
      factory.SetBinding(ToolTipService.IsEnabledProperty, toolTipVisibilityBinding);
      return new DataTemplate
      {
        DataType = typeof(HXP120VLampViewModel),
        VisualTree = factory,
      };
    }
    #endregion
  }
}

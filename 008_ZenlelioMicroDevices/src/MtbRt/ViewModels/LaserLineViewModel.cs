/*
 * Light-path view model for one laser line, exposing the requested and reported enable state and
 * intensity of its LaserLine device. Setters write to the device and apply only on a change, and
 * the Actual getters read back what the hardware reports. Four empty subclasses tie the device
 * names MTBCSULaserLine1 to MTBCSULaserLine4 to this view model through attributes.
 */
using System;
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Devices.MtbRt.Controls;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources.Icons;

namespace Zenlelio.Micro.Devices.MtbRt.ViewModels
{
  public class LaserLineViewModel : LightPathDeviceViewModel
  {
    #region Construction

    public LaserLineViewModel()
    {
    }

    #endregion

    #region Properties

    public new LaserLine Device
    {
      get { return (LaserLine)base.Device; }
      set { base.Device = value; }
    }

    /// <summary>
    /// Read directly from Device with no null check, so Device must be set first.
    /// </summary>
    public RTLaserLineConfiguration Configuration
    {
      get { return Device.Configuration; }
    }

    /// <summary>
    /// The getter returns the requested state; ActualIsEnabled is what LaserPortViewModel watches
    /// to raise LaserLineEnabled.
    /// </summary>
    public bool IsEnabled
    {
      get { return Device.IsEnabled; }
      set
      {
        if (Device.IsEnabled != value)
        {
          Device.IsEnabled = value;
          ApplyDevice(false);
        }
      }
    }

    public bool ActualIsEnabled
    {
      get { return Device.ActualIsEnabled; }
    }

    /// <summary>
    /// Applied with ApplyDevice(true), while IsEnabled passes false. Because doubles are compared
    /// exactly, any difference, however small, triggers an apply.
    /// </summary>
    public double Intensity
    {
      get { return Device.Intensity; }
      set
      {
        if (Device.Intensity != value)
        {
          Device.Intensity = value;
          ApplyDevice(true);
        }
      }
    }

    public double ActualIntensity
    {
      get { return Device.ActualIntensity; }
    }

    #endregion

    #region Overrides

    /// <summary>
    /// The button opens LaserLineControl with the LED icon, and no IconCreated handler is attached.
    /// </summary>
    protected override void InitializeLightPathButtonInformation()
    {
      LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.UserControl;
      LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.MtbRt.Controls.LaserLineControl";
      LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightLED");
      LightPathButtonInformation.PopupHeadline = "Laser Line";
    }

    private void LightPathButtonInformation_IconCreated(object sender, EventArgs e)
    {
      
    }

    #endregion
  }

  /// <summary>
  /// These subclasses add no behaviour; each exists so its attribute can map one device name to
  /// this view model.
  /// </summary>
  [DeviceViewModel("MTBCSULaserLine1")]
  public class CSULaserLine1ViewModel : LaserLineViewModel
  {
    public CSULaserLine1ViewModel()
    {
    }
  }

  [DeviceViewModel("MTBCSULaserLine2")]
  public class CSULaserLine2ViewModel : LaserLineViewModel
  {
    public CSULaserLine2ViewModel()
    {
    }
  }

  [DeviceViewModel("MTBCSULaserLine3")]
  public class CSULaserLine3ViewModel : LaserLineViewModel
  {
    public CSULaserLine3ViewModel()
    {
    }
  }

  [DeviceViewModel("MTBCSULaserLine4")]
  public class CSULaserLine4ViewModel : LaserLineViewModel
  {
    public CSULaserLine4ViewModel()
    {
    }
  }
}

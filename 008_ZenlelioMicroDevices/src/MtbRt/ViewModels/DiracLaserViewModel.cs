/*
 * View models for single lasers shown as light-path devices. The base class carries all behaviour,
 * and six empty subclasses tie the device names MTBDiracLaser1 to MTBDiracLaser6 to it through
 * attributes. Setters write the requested enable state or wavelength into the device and apply it,
 * while the Actual getters read the reported hardware state. Status is derived from the reported
 * state and re-raised when the device reports ActualIsEnabled or ActualIsWarmingUp changes, so the
 * text follows the hardware rather than the request.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources.Icons;

namespace Zenlelio.Micro.Devices.MtbRt.ViewModels
{
  public class DiracLaserViewModel : LightPathDeviceViewModel
  {
    #region Construction

    public DiracLaserViewModel()
    {
      
    }

    #endregion

    #region Properties

    public new Laser Device 
    { 
      get { return (Laser)base.Device; }
      set { base.Device = value; } 
    }

    /// <summary>
    /// Read directly from Device with no null check; Header, ToolTip, Wavelengths and Status test
    /// Device first and return an empty string instead.
    /// </summary>
    public RTLaserConfiguration Configuration
    {
      get { return Device.Configuration;  }
    }

    /// <summary>
    /// The getter returns the requested state, not ActualIsEnabled. Writing the same value again
    /// sends nothing, because the apply runs only on a change.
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

    /// <summary>
    /// Requested wavelength; like IsEnabled, it is applied only when the value differs, and
    /// ActualWavelength holds what the hardware reports.
    /// </summary>
    public int Wavelength
    {
      get { return Device.Wavelength; }
      set
      {
        if (Device.Wavelength != value)
        {
          Device.Wavelength = value;
          ApplyDevice(false);
        }
      }
    }

    public bool ActualIsEnabled
    {
      get { return Device.ActualIsEnabled; }
    }

    public int ActualWavelength
    {
      get { return Device.ActualWavelength; }
    }

    public bool ActualIsWarmingUp
    {
      get { return Device.ActualIsWarmingUp; }
    }

    public override string Header
    {
      get
      {
        if (Device == null || Configuration == null)
          return string.Empty;

        return Configuration.Name;
      }
    }

    public override string ToolTip
    {
      get
      {
        if (Device == null || Configuration == null)
          return string.Empty;

        return Configuration.Name;
      }
    }

    /// <summary>
    /// A tunable laser shows its current requested wavelength, such as "561". A fixed laser lists
    /// its configured wavelengths joined with a comma and space, such as "405, 488".
    /// </summary>
    public string Wavelengths
    {
      get
      {
        if (Device == null || Configuration == null)
          return string.Empty;

        if (Configuration.IsTunable)
          return $"{Device.Wavelength}";

        return string.Join(", ", Configuration.Wavelengths);
      }
    }

    /// <summary>
    /// Off takes precedence over warming up, so a laser reported off reads Off even while
    /// ActualIsWarmingUp is true. Only a laser that is on and not warming up reads Ready.
    /// </summary>
    public string Status
    {
      get 
      {
        if (Device == null || Configuration == null)
          return string.Empty;

        if(!ActualIsEnabled)
          return Localizer.Instance.GetString("RtLasersControl_Status_Off", "Off");
        
        if (ActualIsWarmingUp)
          return Localizer.Instance.GetString("RtLasersControl_Status_WarmingUp", "Warming Up");

        return Localizer.Instance.GetString("RtLasersControl_Status_Ready", "Ready");
      }
    }

    #endregion

    #region Overrides

    /// <summary>
    /// Configuration changes the name behind Header and ToolTip, and either reported-state change
    /// can change Status. Wavelengths is re-raised when the requested wavelength changes.
    /// </summary>
    protected override void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      base.Device_PropertyChanged(sender, e);

      if (e.PropertyName.Equals("Configuration", StringComparison.Ordinal))
      {
        OnPropertyChanged("Header");
        OnPropertyChanged("ToolTip");
      }
      else if (e.PropertyName.Equals("ActualIsEnabled", StringComparison.Ordinal))
      {
        OnPropertyChanged("Status");
      }
      else if (e.PropertyName.Equals("ActualIsWarmingUp", StringComparison.Ordinal))
      {
        OnPropertyChanged("Status");
      }
      else if (e.PropertyName.Equals("Wavelength", StringComparison.Ordinal))
      {
        OnPropertyChanged("Wavelengths");
      }
    }

    /// <summary>
    /// The light-path button opens LaserControl. The handler is removed before it is added, so
    /// repeated setup keeps a single subscription.
    /// </summary>
    protected override void InitializeLightPathButtonInformation()
    {
      LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.UserControl;
      LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.MtbRt.Controls.LaserControl";
      LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightLaser");
      LightPathButtonInformation.IconCreated -= LightPathButtonInformation_IconCreated;
      LightPathButtonInformation.IconCreated += LightPathButtonInformation_IconCreated;

      LightPathButtonInformation.PopupHeadline = "Laser";
    }
    
    /// <summary>
    /// Marks the created icon as the Dirac laser type; senders of other types are ignored.
    /// </summary>
    private void LightPathButtonInformation_IconCreated(object sender, EventArgs e)
    {
      var pathOfLight = sender as PathofLightLaser;
      if (pathOfLight == null)
        return;

      pathOfLight.LaserType = LaserType.Dirac;
    }

    #endregion
  }

  /// <summary>
  /// These subclasses add no behaviour; each exists so its attribute can map one device name to
  /// this view model.
  /// </summary>
  [DeviceViewModel("MTBDiracLaser1")]
  public class DiracLaser1ViewModel : DiracLaserViewModel
  {
    #region Construction

    public DiracLaser1ViewModel()
    {

    }

    #endregion 
  }

  [DeviceViewModel("MTBDiracLaser2")]
  public class DiracLaser2ViewModel : DiracLaserViewModel
  {
    #region Construction

    public DiracLaser2ViewModel()
    {

    }

    #endregion   
  }

  [DeviceViewModel("MTBDiracLaser3")]
  public class DiracLaser3ViewModel : DiracLaserViewModel
  {
    #region Construction

    public DiracLaser3ViewModel()
    {

    }

    #endregion
  }

  [DeviceViewModel("MTBDiracLaser4")]
  public class DiracLaser4ViewModel : DiracLaserViewModel
  {
    #region Construction

    public DiracLaser4ViewModel()
    {

    }

    #endregion 
  }

  [DeviceViewModel("MTBDiracLaser5")]
  public class DiracLaser5ViewModel : DiracLaserViewModel
  {
    #region Construction

    public DiracLaser5ViewModel()
    {

    }

    #endregion   
  }

  [DeviceViewModel("MTBDiracLaser6")]
  public class DiracLaser6ViewModel : DiracLaserViewModel
  {
    #region Construction

    public DiracLaser6ViewModel()
    {

    }

    #endregion 
  }
}

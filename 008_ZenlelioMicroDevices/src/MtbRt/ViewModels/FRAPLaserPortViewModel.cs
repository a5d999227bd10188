/*
 * Laser port for the MTBFRAPLaserPort device, registered as that device's view model. It supplies
 * six fixed line locations, its own display name and port id, and builds line view models from the
 * microscope for the six FRAP line ids. Connecting, tracking enabled lines and the control
 * template come from LaserPortViewModel.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.MtbRt.ViewModels
{
  [DeviceViewModel("MTBFRAPLaserPort")]
  public class FRAPLaserPortViewModel : LaserPortViewModel
  {
    #region Members

    /// <summary>
    /// Static and shared by every instance. The entries are matched exactly against each line's
    /// primary component id when lines are connected or picked, so they must equal the device ids.
    /// </summary>
    private static List<string> laserLineLocations = new List<string>
                                                     {
                                                       "MTBFRAPLaserLine1",
                                                       "MTBFRAPLaserLine2",
                                                       "MTBFRAPLaserLine3",
                                                       "MTBFRAPLaserLine4",
                                                       "MTBFRAPLaserLine5",
                                                       "MTBFRAPLaserLine6",
                                                     };

    #endregion

    #region Properties

    public override List<string> LaserLineLocations
    {
      get{ return laserLineLocations; }
    }

    #endregion

    #region IDirectDevice

    public override string DirectDeviceDisplayName
    {
      get { return Localizer.Instance.GetString("RtLaserPortControl_DirectDeviceDisplayName_FRAP", "FRAP Lasers"); }
    }

    public override ComponentId DirectDeviceId
    {
      get { return ComponentIds.FRAPLaserPort; }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Without a microscope instance no lines are added. Missing or unavailable lines are skipped,
    /// so the port ends with between zero and six lines, in id order, before all properties are
    /// re-raised.
    /// </summary>
    protected override void InitializeSubViewModelsCore()
    {
      var microscope = Microscope.Instance;
      if (microscope == null)
        return;

      CreateLaserLineAndViewModel(ComponentIds.FRAPLaserLine1, "FRAPLaserLine1", microscope);
      CreateLaserLineAndViewModel(ComponentIds.FRAPLaserLine2, "FRAPLaserLine2", microscope);
      CreateLaserLineAndViewModel(ComponentIds.FRAPLaserLine3, "FRAPLaserLine3", microscope);
      CreateLaserLineAndViewModel(ComponentIds.FRAPLaserLine4, "FRAPLaserLine4", microscope);
      CreateLaserLineAndViewModel(ComponentIds.FRAPLaserLine5, "FRAPLaserLine5", microscope);
      CreateLaserLineAndViewModel(ComponentIds.FRAPLaserLine6, "FRAPLaserLine6", microscope);

      RaiseAllPropertiesChanged();
    }

    /// <summary>
    /// Same button setup as the base override, but no IconCreated handler is attached, so the RT
    /// laser type is not set on the icon here.
    /// </summary>
    protected override void InitializeLightPathButtonInformation()
    {
      LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.UserControl;
      LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.MtbRt.Controls.LaserPortControl";
      LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightLaser");
    }

    #endregion
  }
}

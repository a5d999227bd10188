/*
 * Laser port for the MTBCSULaserPort device, registered both as a direct-device plug-in and as
 * that device's view model. It supplies six fixed line locations, its own display name and port
 * id, and builds line view models from the microscope for the six CSU line ids. Connecting,
 * tracking enabled lines and the control template come from LaserPortViewModel.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.MtbRt.ViewModels
{
  [PlugIn("DirectDevice", "MTBCSULaserPort")]
  [DeviceViewModel("MTBCSULaserPort")]
  public class CSULaserPortViewModel : LaserPortViewModel
  {
    #region Members

    /// <summary>
    /// Static and shared by every instance. The entries are matched exactly against each line's
    /// primary component id, so they must equal the device ids.
    /// </summary>
    private static List<string> laserLineLocations = new List<string>
                                                     {
                                                       "MTBCSULaserLine1",
                                                       "MTBCSULaserLine2",
                                                       "MTBCSULaserLine3",
                                                       "MTBCSULaserLine4",
                                                       "MTBCSULaserLine5",
                                                       "MTBCSULaserLine6",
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
      get { return Localizer.Instance.GetString("RtLaserPortControl_DirectDeviceDisplayName_SD", "SD Lasers"); }
    }

    public override ComponentId DirectDeviceId
    {
      get { return ComponentIds.CSULaserPort; }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Without a microscope instance no lines are added. CreateLaserLineAndViewModel skips missing
    /// or unavailable lines, so the port ends with between zero and six lines, in id order.
    /// </summary>
    protected override void InitializeSubViewModelsCore()
    {
      var microscope = Microscope.Instance;
      if (microscope == null)
        return;

      CreateLaserLineAndViewModel(ComponentIds.CSULaserLine1, "CSULaserLine1", microscope);
      CreateLaserLineAndViewModel(ComponentIds.CSULaserLine2, "CSULaserLine2", microscope);
      CreateLaserLineAndViewModel(ComponentIds.CSULaserLine3, "CSULaserLine3", microscope);
      CreateLaserLineAndViewModel(ComponentIds.CSULaserLine4, "CSULaserLine4", microscope);
      CreateLaserLineAndViewModel(ComponentIds.CSULaserLine5, "CSULaserLine5", microscope);
      CreateLaserLineAndViewModel(ComponentIds.CSULaserLine6, "CSULaserLine6", microscope);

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

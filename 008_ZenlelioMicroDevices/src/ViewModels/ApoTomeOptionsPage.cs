/*
 * Options page for the ApoTome that holds no settings of its own: Initialize and Uninitialize do
 * nothing. Its only logic is IsAvailable, which decides whether the page is added to the options
 * UI. It checks, in order, a local flag, a license switch, whether the device manager is
 * available, and whether the microscope reports an ApoTome device.
 */
namespace Zenlelio.Micro.Devices.ViewModels {
  using System.Resources;
  using System.Windows.Controls;
  using Zenlelio.Micro;
  using Zenlelio.Micro.Application;
  using Zenlelio.Micro.Devices;
  using Zenlelio.Micro.Reflection;
  using Zenlelio.Micro.Resources;
  using Zenlelio.Micro.ViewModels;

  #region ApoTomeOptionsPage
  [DataContextEntry("ApoTomeOptionsPage")]
  public class ApoTomeOptionsPage : OptionsPageViewModel {

    /// <summary>
    /// While this flag is true, IsAvailable returns false before any license or device check runs.
    /// </summary>
    private bool isDisabled = true;

    /// <summary> 
    /// Determines wheter this page will be avialable or not. If not, it won't be added to the options UI.
    /// </summary>
    public bool IsAvailable {
      get {
        // is license tool active
        if (this.isDisabled) {
          return false;
        }

        if (!ZENLicensor.Instance.IsEnabledDevelopmentInternals) {
          return false;
        }

        // Testing Microscope.Instance for null here keeps the HasDevice call below from
        // dereferencing null.
        if (!ApplicationContext.Current.IsDeviceManagerAvailable || Microscope.Instance == null) {
          return false;
        }

        return Microscope.Instance.HasDevice("ApoTome");
      }
    }

    #region OptionsPageViewModel implementation
    /// <see cref="OptionsPageViewModel.Uninitialize"/>
    public override void Uninitialize(bool apply) {
    }

    /// <see cref="OptionsPageViewModel.Initialize"/>
    public override void Initialize(bool isDirectlyOpened) {
    }

    #endregion OptionsPageViewModel
  }
  #endregion ApoTomeOptionsPage
}

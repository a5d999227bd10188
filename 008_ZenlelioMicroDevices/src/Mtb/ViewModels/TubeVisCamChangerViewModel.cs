/*
 * Tube VisCam changer view model that keeps the base changer setup and only sets the popup
 * headline.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    /// <summary>
    /// Tube or Tv VisCam changer view model
    /// </summary>
    [DeviceViewModel("MTBTubeVisCamChanger")]
    public class TubeVisCamChangerViewModel : ChangerViewModel
    {
        protected override void InitializeLightPathButtonInformation()
        {
            // Base setup first, so this headline remains.
            base.InitializeLightPathButtonInformation();
            LightPathButtonInformation.PopupHeadline = "TubeVisCamChanger";
        }

    }
}

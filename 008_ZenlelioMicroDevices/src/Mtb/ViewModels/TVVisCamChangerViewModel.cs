/*
 * TV/VisCam changer view model that keeps the base changer setup and only sets the popup headline.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    /// <summary>
    /// Tube or Tv VisCam changer view model
    /// </summary>
    [DeviceViewModel("MTB2TVVisCamChanger")]
    public class TVVisCamChangerViewModel : ChangerViewModel
    {
        protected override void InitializeLightPathButtonInformation()
        {
            // Base setup first, so this headline remains.
            base.InitializeLightPathButtonInformation();
            LightPathButtonInformation.PopupHeadline = "TVVisCamChanger";
        }

    }
}

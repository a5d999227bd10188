/*
 * Camera port changer view model that reuses the base changer's button setup and only sets its own
 * popup headline.
 */
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    [DeviceViewModel("MTBCameraPortChanger")]
    public class CameraPortChangerViewModel : ChangerViewModel
    {
        #region implementation stuff

        protected override void InitializeLightPathButtonInformation()
        {
            // The base call runs first, so the headline assigned after it takes effect.
            base.InitializeLightPathButtonInformation();
            LightPathButtonInformation.PopupHeadline = "CameraPortChanger";
        }

        #endregion
    }
}

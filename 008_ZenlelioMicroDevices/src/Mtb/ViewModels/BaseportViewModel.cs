/*
 * Changer view model for the baseport changer; it keeps the base button setup and only sets the
 * popup headline.
 */
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    [DeviceViewModel("MTBBaseportChanger")]
    public class BaseportViewModel : ChangerViewModel
    {
        #region implementation stuff

        protected override void InitializeLightPathButtonInformation()
        {
            // The base call runs first, so the headline assigned after it takes effect.
            base.InitializeLightPathButtonInformation();
            LightPathButtonInformation.PopupHeadline = "BaseportChanger";
        }

        #endregion
    }
}

/*
 * Shows the structured-illumination grid changer through the shared changer view model, adding
 * only a fixed tooltip text.
 */
using System.Windows.Interop;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.GUI;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    [DeviceViewModel("MTBRLApoTomeGridChanger")]
    public class ApoTomeGridChangerViewModel : ChangerViewModel
    {
        public override string ToolTip
        {
            get 
            {
                return "ApoTome Grid Changer";
            }
        }
    }

}

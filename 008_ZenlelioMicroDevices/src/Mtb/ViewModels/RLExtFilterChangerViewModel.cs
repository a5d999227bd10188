/*
 * Registers a filter changer for the MTBRLExtFilterChanger type that, unlike the other filter
 * changers here, shows advanced mode and draws its filter wheel icon coloured.
 */
using System;
using System.Windows;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources.Icons;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    [DeviceViewModel(MicroDeviceTypeValues.MTBRLExtFilterChanger)]
    public class RLExtFilterChangerViewModel : FilterChangerViewModel
    {
        protected override void InitializeLightPathButtonInformation()
        {
            base.InitializeLightPathButtonInformation();
            base.LightPathButtonInformation.AdvancedModeVisibility = Visibility.Visible;
            base.LightPathButtonInformation.PopupHeadline = "RLExtFilterChanger";
        }

        protected override void LightPathButtonInformation_IconCreated(object sender, EventArgs e)
        {
            // Replaces the base handler without calling it: only a filter wheel icon is affected,
            // and it is marked coloured.
            PathOfLightFilterWheel pathOfLightFilterWheel = sender as PathOfLightFilterWheel;
            if (pathOfLightFilterWheel == null)
            {
                return;
            }

            pathOfLightFilterWheel.IsColored = true;
        }
    }
}

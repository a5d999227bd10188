/*
 * Shows the transmitted-light DIC shift servo. The header gives its reported position and unit,
 * and clicking opens a popup with DICServoControl and the prism icon.
 */
using System;

using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources.Icons;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    [DeviceViewModel("MTBTLDICShift")]
    public class TransmittedLightDICShiftViewModel : DICServoViewModel
    {
        /// <summary>
        /// Overrides the <see cref="MainViewModel.Header"/>
        /// </summary>
        public override string Header
        {
            get
            {
                // Rounding to two places and then formatting with "0" shows a whole number. For
                // example, 3.7 displays as "4", followed by the unit from the device configuration
                // and the word "Shift".
                return Math.Round(ActualPosition, 2).ToString("0") + " " + this.Device.Configuration.PositionUnit + " Shift";
            }
        }
       
        // Initializes the <see cref="LightPathButtonInformation"/>.
        protected override void InitializeLightPathButtonInformation()
        {
            this.LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.Popup;
            this.LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.DICServoControl";

            LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightPrism");

            // Don't translate it, since there is no translation available
            this.LightPathButtonInformation.PopupHeadline = "DIC Shift";
        }
    }
}

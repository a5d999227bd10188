/*
 * Shows a LaserMirror device on the light path as a popup button with a fixed header, a fixed
 * tooltip and a mirror-direction filter icon. Neither text depends on the device, so no
 * property-change handling is added.
 */
using System.Windows;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;


namespace Zenlelio.Micro.Devices.Compounds.ViewModels
{
    [DeviceViewModel("LaserMirror")]
    public class LaserMirrorViewModel : LightPathDeviceViewModel
    {
        #region Ctor

        public LaserMirrorViewModel()
        {
        }

        #endregion

        /// <summary>
        /// Typed view of the base device. The getter casts, so a device that is not a LaserMirror
        /// would throw when read.
        /// </summary>
        public new LaserMirror Device
        {
            get { return (LaserMirror) base.Device; }
            set { base.Device = value; }
        }

        #region BaseDeviceViewModel

        public override string Header
        {
            get
            {
                return "'`\\_(ò_Ó)_/´'";
            }
        }

        public override string ToolTip
        {
            get
            {
                return "Laser Mirror";
            }
        }

        protected override void InitializeLightPathButtonInformation()
        {
            LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.Popup;
            LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightFilterSWNE");
            LightPathButtonInformation.PopupHeadline = "Laser Mirror";
        }

        #endregion
    }
}

/*
 * Presents a MultiLaser device as one light-path button that opens a popup. The header, tooltip
 * and popup headline are localized texts rather than device data. When the icon is created, it is
 * set to the plain laser type, as for single lasers. A Configuration change on the device raises
 * change notifications for the header and tooltip texts.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Zenlelio.Micro.Devices.Compounds.Controls;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources.Icons;

namespace Zenlelio.Micro.Devices.Compounds.ViewModels
{
    /// <summary>
    ///   ViewModel that is used to represent the MultiLaser device type within the light path UI.
    /// </summary>
    [DeviceViewModel("MultiLaser")]
    public class MultiLaserViewModel : LightPathDeviceViewModel
    {
        #region Ctor

        public MultiLaserViewModel()
        {
        }

        #endregion

        public new MultiLaser Device
        {
            get { return (MultiLaser) base.Device; }
            set { base.Device = value; }
        }

        /// <summary>
        /// Has no null check, so it throws if no device is attached.
        /// </summary>
        public MultiLaserConfiguration Configuration
        {
            get { return Device.Configuration; }
        }

        #region BaseDeviceViewModel

        public override string Header
        {
            get
            {
                // Looks the text up in the localizer under a fixed key, so it is the same
                // whichever device is attached.
                return Localizer.Instance.GetString("MultiLaserControl_LightPath_Header", "Lasers");
            }
        }

        public override string ToolTip
        {
            get
            {
                return Localizer.Instance.GetString("MultiLaserControl_LightPath_ToolTip", "Lasers");
            }
        }

        protected override void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.Device_PropertyChanged(sender, e);

            if (e.PropertyName.Equals("Configuration", StringComparison.Ordinal))
            {
                OnPropertyChanged("Header");
                OnPropertyChanged("ToolTip");
            }
        }

        protected override void InitializeLightPathButtonInformation()
        {
            LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.Popup;
            LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightLaser");
            // Removing the handler before adding it keeps at most one subscription from this
            // instance across repeated initialization.
            LightPathButtonInformation.IconCreated -= LightPathButtonInformation_IconCreated;
            LightPathButtonInformation.IconCreated += LightPathButtonInformation_IconCreated;
            LightPathButtonInformation.PopupHeadline =
                Localizer.Instance.GetString("MultiLaserControl_Popup_Headline", "Laser Module Lasers");
        }

        private void LightPathButtonInformation_IconCreated(object sender, EventArgs e)
        {
            // Icons of any other type are ignored.
            var icon = sender as PathofLightLaser;

            if (icon == null)
            {
                return;
            }

            icon.LaserType = LaserType.Laser;
        }

        #endregion

    }
}

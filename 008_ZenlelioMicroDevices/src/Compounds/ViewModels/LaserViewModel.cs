/*
 * Presents a Compounds.Laser device as a light-path button that opens a popup. The header shows
 * the configured wavelength in nanometres, and the tooltip adds the device name. Both texts are
 * recomputed whenever the device reports a Configuration change. The six empty subclasses differ
 * only by the key in their DeviceViewModel attribute, so the slots Laser1 to Laser6 each get their
 * own view model type with this shared behaviour.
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
    public abstract class LaserViewModel : LightPathDeviceViewModel
    {
        #region Ctor

        public LaserViewModel()
        {
        }

        #endregion

        /// <summary>
        /// Hides the base Device with a typed view. The getter casts, so a base device of another
        /// type throws InvalidCastException when read.
        /// </summary>
        public new Compounds.Laser Device
        {
            get { return (Compounds.Laser) base.Device; }
            set { base.Device = value; }
        }

        /// <summary>
        /// Reads through Device with no null check, so a device must be attached before this is
        /// used.
        /// </summary>
        public LaserConfiguration Configuration
        {
            get { return Device.Configuration; }
        }

        #region BaseDeviceViewModel

        public override string Header
        {
            get
            {
                // Device is tested before Configuration because the Configuration getter
                // dereferences Device. With a wavelength of 561 the header reads "561 nm".
                if (Device == null || Configuration == null)
                {
                    return string.Empty;
                }

                return string.Format("{0} nm", Configuration.Wavelength);
            }
        }

        public override string ToolTip
        {
            get
            {
                if (Device == null || Configuration == null)
                {
                    return string.Empty;
                }

                return string.Format("{0} ({1} nm)", Device.Name, Configuration.Wavelength);
            }
        }

        protected override void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.Device_PropertyChanged(sender, e);

            // Header and ToolTip both come from Configuration.Wavelength, so a replaced
            // configuration must re-raise both for bindings to refresh.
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
            // instance if initialization runs more than once.
            LightPathButtonInformation.IconCreated -= LightPathButtonInformation_IconCreated;
            LightPathButtonInformation.IconCreated += LightPathButtonInformation_IconCreated;
            LightPathButtonInformation.PopupHeadline = "Laser";
        }

        private void LightPathButtonInformation_IconCreated(object sender, EventArgs e)
        {
            // Only PathofLightLaser icons are adjusted; any other icon type is left as created.
            var icon = sender as PathofLightLaser;

            if (icon == null)
            {
                return;
            }

            icon.LaserType = LaserType.Laser;
        }

        #endregion
    }

    [DeviceViewModel("Laser1")]
    public class Laser1ViewModel : LaserViewModel
    {
        public Laser1ViewModel()
        {
        }
    }

    [DeviceViewModel("Laser2")]
    public class Laser2ViewModel : LaserViewModel
    {
        public Laser2ViewModel()
        {
        }
    }

    [DeviceViewModel("Laser3")]
    public class Laser3ViewModel : LaserViewModel
    {
        public Laser3ViewModel()
        {
        }
    }

    [DeviceViewModel("Laser4")]
    public class Laser4ViewModel : LaserViewModel
    {
        public Laser4ViewModel()
        {
        }
    }

    [DeviceViewModel("Laser5")]
    public class Laser5ViewModel : LaserViewModel
    {
        public Laser5ViewModel()
        {
        }
    }

    [DeviceViewModel("Laser6")]
    public class Laser6ViewModel : LaserViewModel
    {
        public Laser6ViewModel()
        {
        }
    }
}

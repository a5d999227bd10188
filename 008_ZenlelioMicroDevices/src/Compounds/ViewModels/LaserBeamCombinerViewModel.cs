/*
 * Presents a BeamCombiner device as a light-path button that opens a popup with a filter-style
 * icon. Its header and tooltip come from the combiner's configured wavelength and name, and are
 * refreshed when the configuration changes. It matches the laser view model except that no icon
 * handler is attached. The six empty subclasses bind the keys LaserBeamCombiner1 to
 * LaserBeamCombiner6 to this shared behaviour.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources.Icons;

namespace Zenlelio.Micro.Devices.Compounds.ViewModels
{
    public abstract class LaserBeamCombinerViewModel : LightPathDeviceViewModel
    {
        #region Ctor

        public LaserBeamCombinerViewModel()
        {
        }

        #endregion

        /// <summary>
        /// Typed view of the base device. The getter casts, so a non-BeamCombiner device throws
        /// InvalidCastException when read.
        /// </summary>
        public new BeamCombiner Device
        {
            get { return (BeamCombiner) base.Device; }
            set { base.Device = value; }
        }

        /// <summary>
        /// Has no null check, so it throws if no device is attached.
        /// </summary>
        public BeamCombinerConfiguration Configuration
        {
            get { return Device.Configuration; }
        }

        #region BaseDeviceViewModel

        public override string Header
        {
            get
            {
                // Device is checked first because Configuration dereferences it.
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

                // With the name "LaserBeamCombiner3" and a wavelength of 640, the tooltip reads
                // "LaserBeamCombiner3 (640 nm)".
                return string.Format("{0} ({1} nm)", Device.Name, Configuration.Wavelength);
            }
        }

        protected override void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.Device_PropertyChanged(sender, e);

            // A new configuration can change the wavelength, so both derived texts are re-raised.
            if (e.PropertyName.Equals("Configuration", StringComparison.Ordinal))
            {
                OnPropertyChanged("Header");
                OnPropertyChanged("ToolTip");
            }
        }

        protected override void InitializeLightPathButtonInformation()
        {
            LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.Popup;
            // No IconCreated handler is registered, so the icon is shown as created.
            LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightFilterNWSE");
            LightPathButtonInformation.PopupHeadline = "Laser Beam Combiner";
        }

        #endregion
    }

    [DeviceViewModel("LaserBeamCombiner1")]
    public class LaserBeamCombiner1ViewModel : LaserBeamCombinerViewModel
    {
        public LaserBeamCombiner1ViewModel()
        {
        }
    }

    [DeviceViewModel("LaserBeamCombiner2")]
    public class LaserBeamCombiner2ViewModel : LaserBeamCombinerViewModel
    {
        public LaserBeamCombiner2ViewModel()
        {
        }
    }

    [DeviceViewModel("LaserBeamCombiner3")]
    public class LaserBeamCombiner3ViewModel : LaserBeamCombinerViewModel
    {
        public LaserBeamCombiner3ViewModel()
        {
        }
    }

    [DeviceViewModel("LaserBeamCombiner4")]
    public class LaserBeamCombiner4ViewModel : LaserBeamCombinerViewModel
    {
        public LaserBeamCombiner4ViewModel()
        {
        }
    }

    [DeviceViewModel("LaserBeamCombiner5")]
    public class LaserBeamCombiner5ViewModel : LaserBeamCombinerViewModel
    {
        public LaserBeamCombiner5ViewModel()
        {
        }
    }

    [DeviceViewModel("LaserBeamCombiner6")]
    public class LaserBeamCombiner6ViewModel : LaserBeamCombinerViewModel
    {
        public LaserBeamCombiner6ViewModel()
        {
        }
    }
}

/*
 * Presents the FRAP slider as a light-path button with a FRAP icon, a headline and Nothing
 * behaviour, so no popup control is named. It keeps no state of its own and only exposes the
 * device and its configuration typed for this slider.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Zenlelio.Micro;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources.Icons;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    /// <summary>
    /// A view-model implementation for the FRAP slider device.
    /// </summary>
    [DeviceViewModel(MicroDeviceTypeValues.MTBFRAP)]
    public class FRAPSliderViewModel : LightPathDeviceViewModel
    {
        #region Public properties

        /// <summary>
        /// Gets or sets the device for this view-model.
        /// </summary>
        /// <value>The device.</value>
        public new FRAPSlider Device
        {
            get
            {
                // The direct cast throws if the base holds a device that isn't a FRAPSlider.
                return (FRAPSlider)base.Device;
            }

            set
            {
                base.Device = value;
            }
        }

        /// <summary>
        /// Gets the configuration of the device.
        /// </summary>
        public DeviceConfiguration Configuration
        {
            // Returns the general DeviceConfiguration type and needs an attached device; a null
            // Device throws here.
            get { return this.Device.Configuration; }
        }

        #endregion Public properties

        #region Protected methods

        protected override void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only forwards to the base; the slider has no derived properties of its own to raise.
            base.Device_PropertyChanged(sender, e);
        }

        /// <summary>
        /// Initializes the light path button information.
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            // No ControlSource is set, unlike the lamps, which use Popup behaviour.
            this.LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.Nothing;

            this.LightPathButtonInformation.AddIconSource(
                "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightFRAP");
            this.LightPathButtonInformation.PopupHeadline = "FRAP Slider";
        }

        #endregion Protected methods
    }
}

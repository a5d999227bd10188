/*
 * Lets the transmitted-light halogen lamp act as a direct-device plug-in. On activation it creates
 * and connects its own lamp device, adds itself to the direct-device list, puts itself in the
 * hardware setting's forced-activation list when it is chosen, and sets its activation flags from
 * the current selection. The control template is built once in code. It disables the lamp control
 * while the device is not alive and shows a warning tooltip in its place.
 */
namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using CoreControls;
    using Zenlelio.Micro.Localization;
    using Devices.Mtb.Controls;
    using Reflection;

    /// <summary>
    /// The two attributes register the class under the same device key, both as a direct-device
    /// plug-in and as a device view model.
    /// </summary>
    [PlugIn("DirectDevice", "MTBTLHalogenLamp")]
    [DeviceViewModel("MTBTLHalogenLamp")]
    public class TransmittedLightLampViewModel : LampViewModel, IDirectDevice
    {
        /// <summary>
        /// Cached template, built on the first read of ControlTemplate and returned unchanged on
        /// every later read.
        /// </summary>
        private DataTemplate controlTemplate;

        /// <summary>
        /// Gets the unlocalized display name of the device as plugin to display when activating direct devices.
        /// </summary>
        /// <value>
        /// The name used for displaying direct device.
        /// </value>
        public string DirectDeviceDisplayName
        {
            // The third argument is the default text handed to the localizer with the group and
            // key.
            get { return Localizer.Instance.GetGroupedString("MultiTrackControl", "DirectDeviceTransmittedLight", "TL Lamp"); }
        }

        /// <summary>
        /// Gets the ID of the direct device plugin.
        /// </summary>
        /// <value>
        /// The ID must be the full ID of the device the plug-in is related to.
        /// </value>
        public ComponentId DirectDeviceId
        {
            get { return Devices.ComponentIds.TLHalogenLamp; }
        }

        /// <summary>
        /// Gets the Control template for the device.
        /// </summary>
        /// <value>
        /// The control template.
        /// </value>
        public DataTemplate ControlTemplate
        {
            get
            {
                // The template is built only on the first read; later reads skip
                // CreateControlTemplate and return the same instance.
                if (this.controlTemplate == null)
                {
                    this.controlTemplate = this.CreateControlTemplate();
                }

                return this.controlTemplate;
            }
        }

        /// <summary>
        /// Initializes the device.
        /// </summary>
        /// <param name="deviceManager">The device manager used for device initialization.</param>
        /// <param name="setSelectedDirectDevice">The action to set the selected direct device.</param>
        /// <returns>True, if the device is successfully initialized.</returns>
        public bool ActivateDirectDevice(Devices.IDeviceManager deviceManager, System.Action<ComponentId> setSelectedDirectDevice)
        {
            // An existing device instance is reused; a new lamp is created only when none is
            // attached yet.
            if (this.Device == null)
            {
                this.Device = new TransmittedLightLamp();
            }

            // Before connecting, the device is marked activated, disconnected and reset, so a
            // repeated activation starts from reset parameters and not from an earlier connection.
            this.Device.IsActivated = true;
            this.Device.Disconnect();
            this.Device.ResetParameters();
            bool success = false;

            // All three conditions must hold to connect: a microscope instance, a microscope that
            // has the lamp's primary id, and a non-null device manager. For example, a null
            // manager clears the device and returns false.
            if (Microscope.Instance != null && Microscope.Instance.HasDevice(this.Device.ComponentId.Primary) && deviceManager != null)
            {
                success = true;
                this.Device.ConnectComplete(deviceManager);
                // A full property-change refresh follows the connect so that bindings re-read the
                // values of the now connected device.
                this.RaiseAllPropertiesChanged();
            }
            else
            {
                // On failure the device is dropped, so the view model keeps no lamp that was never
                // connected, and the caller gets false.
                this.Device = null;
            }

            return success;
        }

        /// <summary>
        /// Adds the directDevice and the DirectDeviceDisplayName to the directDevices.
        /// </summary>
        /// <param name="directDevices">The direct devices MetadataListItemCollection to add to.</param>
        public void AddToDirectDevices(MetadataListItemCollection directDevices)
        {
            // The entry is added only when no item with this id exists, so repeated calls leave a
            // single entry.
            if (directDevices.GetAtValue(this.DirectDeviceId) == null)
            {
                directDevices.Add(new MetadataListItem(this.DirectDeviceId, this.DirectDeviceDisplayName));
            }
        }

        /// <summary>
        /// Sets the value for ForcedActivatedDevices based on selected Direct Device
        /// </summary>
        /// <param name="selectedDirectDevice">The selected direct device.</param>
        /// <param name="deviceManager">The device manager.</param>
        /// <param name="otherDirectDevices">The other direct devices.</param>
        public void FillForcedActivatedDevices(ComponentId selectedDirectDevice, Devices.IDeviceManager deviceManager, List<IDirectDevice> otherDirectDevices)
        {
            // Only a HardwareSetting manager has the forced-activation list; with any other
            // manager type, or null, the method does nothing.
            HardwareSetting manager = deviceManager as HardwareSetting;

            if (manager == null)
            {
                return;
            }

            // This lamp's id is added only when it is the selected device and not yet listed,
            // which keeps duplicates out. Selecting another device never removes it here.
            if (selectedDirectDevice == this.DirectDeviceId && !manager.ForcedActivatedDevices.Contains(this.DirectDeviceId))
            {
                manager.ForcedActivatedDevices.Add(this.DirectDeviceId);
            }
        }

        /// <summary>
        /// Adapts the device manager based on selectedDirectDevice
        /// </summary>
        /// <param name="selectedDirectDevice">The selected direct device.</param>
        /// <param name="deviceManager">The device manager.</param>
        /// <param name="otherDirectDevices">The other direct devices.</param>
        public void AdaptDeviceManager(ComponentId selectedDirectDevice, Devices.IDeviceManager deviceManager, List<IDirectDevice> otherDirectDevices)
        {
            // The "Standard" selection leaves both activation flags exactly as they were.
            if (selectedDirectDevice.Id == "Standard")
            {
                return;
            }

            // The selected device gets forced and activated, and any other selection clears both
            // flags. Example: selecting another direct device's id sets IsActivationForced and
            // IsActivated to false.
            if (selectedDirectDevice == this.DirectDeviceId)
            {
                this.IsActivationForced = true;
                this.IsActivated = true;
            }
            else
            {
                this.IsActivationForced = false;
                this.IsActivated = false;
            }
        }

        /// <summary>
        /// Initializes the light path button information.
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            base.InitializeLightPathButtonInformation();
            // The base button setup is kept, and only the headline is replaced with fixed,
            // unlocalized text.
            this.LightPathButtonInformation.PopupHeadline = "TL Lamp";
        }

        private DataTemplate CreateControlTemplate()
        {
            // The template is built in code. Its DataContext is set to this view model instance,
            // not to the item the template is applied to.
            var controlFactory = new FrameworkElementFactory(typeof(LampControl));
            controlFactory.SetValue(FrameworkElement.DataContextProperty, this);
            // The control's IsEnabled follows IsAlive. The tooltip stays visible on a disabled
            // control.
            controlFactory.SetBinding(UIElement.IsEnabledProperty, new Binding("IsAlive"));
            controlFactory.SetValue(ToolTipService.ShowOnDisabledProperty, true);
            controlFactory.SetValue(
                ToolTipService.ToolTipProperty,
                Localizer.Instance.GetGroupedString("MultiTrackControl", "NoTLLampWarning", "No transmitted light device available!"));
            // The tooltip's own IsEnabled binds to the inverted IsAlive, so the warning shows only
            // when the control is disabled. Example: IsAlive false disables the control and
            // enables the tooltip.
            var enableBinding = new Binding("IsAlive");
            enableBinding.Converter = ValueConverters.InvertBool;
            controlFactory.SetBinding(ToolTipService.IsEnabledProperty, enableBinding);

            return new DataTemplate { DataType = typeof(HXP120VLampViewModel), VisualTree = controlFactory };
        }
    }
}

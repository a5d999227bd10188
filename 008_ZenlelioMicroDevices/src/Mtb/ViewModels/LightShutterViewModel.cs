/*
 * Presents a shutter as a light-path button that flips between open and closed on a click, without
 * a popup. The requested state goes to the device through IsClosed and is applied at once. The
 * header text and the icon follow the state the device reports back, so the display changes only
 * after the device confirms. Device property changes are turned into Header and ToolTip
 * notifications, and the icon is bound directly to the device.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;

using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Resources;
using Zenlelio.Micro.Resources.Icons;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    /// <summary>
    /// Display and control view model for shutter.
    /// </summary>
    public class LightShutterViewModel : LightPathDeviceViewModel
    {
        /// <summary>
        /// Gets or sets the device.
        /// </summary>
        /// <value>The device.</value>
        public new Shutter Device
        {
            get
            {
                // Assumes the base holds a Shutter. A non-null device of another type makes this
                // cast throw.
                return (Shutter)base.Device;
            }

            set
            {
                base.Device = value;
            }
        }

        /// <summary>
        /// Gets the header.
        /// </summary>
        /// <value>The header.</value>
        public override string Header
        {
            get
            {
                // Uses the reported state, not the requested one, so after a click the header
                // keeps its old text until the device reports the change.
                if (this.ActualIsClosed)
                {
                    return "Closed";
                }

                return "Open";
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this shutter is closed.
        /// </summary>
        /// <value><c>true</c> if this shutter is closed; otherwise, <c>false</c>.</value>
        public bool IsClosed
        {
            get
            {
                return this.Device.IsClosed;
            }

            set
            {
                // Writes and applies only on a real change, so setting the current value sends
                // nothing to the device.
                if (this.Device.IsClosed != value)
                {
                    this.Device.IsClosed = value;
                    this.ApplyDevice(false);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this shutter is closed in reality.
        /// </summary>
        /// <value><c>true</c> if this instance is in the reality closed; otherwise, <c>false</c>.</value>
        public bool ActualIsClosed
        {
            get
            {
                return this.Device.ActualIsClosed;
            }
        }

        /// <summary>
        /// Does the custom non popup logic.
        /// </summary>
        public override void DoCustomNonPopupLogic()
        {
            // Toggles the requested state, not the reported one. Two clicks before the device
            // reports back therefore end at the original request.
            this.IsClosed = !this.IsClosed;
        }

        /// <summary>
        /// Handles the PropertyChanged event of the Device control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        protected override void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The base handler runs first. A change of the reported state then refreshes Header,
            // and a configuration change refreshes ToolTip.
            base.Device_PropertyChanged(sender, e);

            if (e.PropertyName.Equals("ActualIsClosed", StringComparison.Ordinal))
            {
                this.OnPropertyChanged("Header");
            }
            else if (e.PropertyName.Equals("Configuration", StringComparison.Ordinal))
            {
                this.OnPropertyChanged("ToolTip");
            }
        }

        /// <summary>
        /// Initializes the light path button information.
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            this.LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.NonSelectable;
            this.LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.TransmittedLightShutterControl";
            // Removing before adding keeps exactly one subscription when this method runs more
            // than once.
            this.LightPathButtonInformation.IconCreated -= this.LightPathButtonInformation_IconCreated;
            this.LightPathButtonInformation.IconCreated += this.LightPathButtonInformation_IconCreated;
            this.LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightShutterVertical");
            this.LightPathButtonInformation.PopupHeadline = "Shutter";
        }

        /// <summary>
        /// Handles the IconCreated event of the LightPathButtonInformation control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void LightPathButtonInformation_IconCreated(object sender, EventArgs e)
        {
            // Icons of any other type raised through the same event are ignored.
            PathOfLightShutterVertical icon = sender as PathOfLightShutterVertical;
            if (icon == null)
            {
                return;
            }

            Binding binding = new Binding();
            // The source is the device held at the moment the icon is created. If Device is
            // replaced later, this icon stays bound to the earlier device.
            binding.Source = this.Device;
            binding.Path = new PropertyPath("ActualIsClosed");
            icon.SetBinding(PathOfLightShutterVertical.IsClosedProperty, binding);
        }
    }
}

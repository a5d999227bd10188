/*
 * Presents a lamp as a light-path button whose header is the reported intensity and unit. It
 * offers an intensity setter and three mutually exclusive mode check boxes (manual, 3200K,
 * standby) that stay in step with the device's LampMode parameter. User edits flow from the
 * properties through the SetIsXChecked methods and SetLampMode into the Lamp device and then
 * ApplyDevice. Device_PropertyChanged carries device-side changes back as property notifications
 * and re-syncs the boxes. When a device is attached, EnforceValues clamps an out-of-range
 * intensity before the mode boxes are synced.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Data;
using Zenlelio.Micro;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources.Icons;
using Zenlelio.Micro.Scripting;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    /// <summary>
    /// A view-model implementation for the Lamp device.
    /// </summary>
    public class LampViewModel : LightPathDeviceViewModel
    {
        #region Private members

        /// <summary>
        /// Backing flags for the mode check boxes; checking one clears the other two, but
        /// unchecking one directly can leave all three false.
        /// </summary>
        private bool isManualChecked;
        private bool is3200KChecked;
        private bool isStandbyChecked;

        #endregion Private members

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="LampViewModel"/> class.
        /// </summary>
        public LampViewModel()
        {
            // With no device attached yet, SetLampModeDependencies returns at once;
            // OnDeviceChanged repeats the sync once a device is set.
            this.SetLampModeDependencies();
        }

        #endregion Constructor

        #region Public properties

        /// <summary>
        /// Gets or sets the device for this view-model.
        /// </summary>
        /// <value>The device.</value>
        public new Lamp Device
        {
            get
            {
                // Hides the base Device behind a Lamp-typed property; the direct cast throws if
                // the base holds a device of another type.
                return (Lamp)base.Device;
            }

            set
            {
                base.Device = value;
            }
        }

        /// <summary>
        /// Gets the configuration of the device.
        /// </summary>
        public LampConfiguration Configuration
        {
            // Needs an attached device; a null Device throws here and in every member that reads
            // Configuration.
            get { return this.Device.Configuration; }
        }

        /// <summary>
        /// Gets the header.
        /// </summary>
        /// <value>The header.</value>
        public override string Header
        {
            get
            {
                // Formats the reported intensity to one decimal in the current culture and appends
                // the unit, e.g. 5.26 with unit Volt gives "5.3 V".
                return this.ActualIntensity.ToString("0.0") + " " + this.IntensityUnit;
            }
        }

        public string IntensityUnit
        {
            get
            {
                // Ordinal, case-sensitive match: only the exact text Volt is shortened to V, and
                // every other unit is shown as configured.
                if (this.Configuration.PositionUnit.Equals("Volt", StringComparison.Ordinal))
                {
                    return "V";
                }

                return this.Configuration.PositionUnit;
            }
        }

        /// <summary>
        /// Gets or sets the intensity.
        /// </summary>
        /// <value>The intensity.</value>
        public double Intensity
        {
            get 
            { 
                return this.Device.Intensity; 
            }

            set 
            {
                // Exact double comparison, so writing the current value again neither switches the
                // mode nor applies.
                if (this.Device.Intensity != value)
                {
                    // For every component except the two ReoFlLED ids, an intensity change first
                    // switches to Manual with callApply false, so the mode is only stored; the
                    // single ApplyDevice call below follows both writes.
                    if (this.Device.ComponentId != ComponentIds.ReoFlLED && this.Device.ComponentId != ComponentIds.ReoFlLED2)
                    {
                        this.SetIsManualChecked(true, false);
                    }

                    this.Device.Intensity = value;

                    this.ApplyDevice(true);
                }
            }
        }

        /// <summary>
        /// Gets the actual intensity.
        /// </summary>
        /// <value>The actual intensity.</value>
        public double ActualIntensity
        {
            get 
            { 
                return this.Device.ActualIntensity; 
            }
        }

        /// <summary>
        /// Gets or sets the lamp mode.
        /// </summary>
        /// <value>The lamp mode.</value>
        public LampMode LampMode
        {
            get
            {
                // The getter returns the reported ActualLampMode, while the setter writes the
                // requested LampMode; these are separate device properties.
                return this.Device.ActualLampMode;
            }

            set
            {
                this.SetLampMode(value, true);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether manual is checked.
        /// </summary>
        /// <value>
        /// <c>true</c> if manual is checked; otherwise, <c>false</c>.
        /// </value>
        public bool IsManualChecked
        {
            get 
            {
                return this.isManualChecked; 
            }

            set 
            {
                // The UI path passes true, so a mode change caused by checking the box is applied
                // to the device at once.
                this.SetIsManualChecked(value, true);
            }
        }

        /// <summary>
        /// Gets or sets whether 3200K is checked.
        /// </summary>
        /// <value>
        /// <c>true</c> if 3200K is checked; otherwise, <c>false</c>.
        /// </value>
        public bool Is3200KChecked
        {
            get 
            {
                return this.is3200KChecked; 
            }

            set
            {
                this.SetIs3200KChecked(value, true);
            }
        }

        /// <summary>
        /// Gets or sets whether standby is checked.
        /// </summary>
        /// <value>
        /// <c>true</c> if standby is checked; otherwise, <c>false</c>.
        /// </value>
        public bool IsStandbyChecked
        {
            get 
            {
                return this.isStandbyChecked; 
            }

            set
            {
                this.SetIsStandbyChecked(value, true);
            }
        }

        public bool IsActive
        {
            get
            {
                // Active only when the device reports the lamp active and the base IsAlive flag is
                // set.
                return this.Device.ActualLampActive && this.IsAlive;
            }
        }

        public bool IsOn
        {
            get
            {
                // Drives the halogen icon through the binding made in the IconCreated handler; an
                // actual intensity of zero or below shows as off.
                return this.ActualIntensity > 0 && this.IsActive;
            }
        }

        #endregion Public properties

        #region Public methods

        /// <summary>
        /// Called when the device has been changed.
        /// </summary>
        protected override void OnDeviceChanged()
        {
            base.OnDeviceChanged();

            if (this.Device == null)
            {
                return;
            }

            // Clamping runs before the mode sync, which can reach ApplyDevice through the public
            // check-box setters.
            this.EnforceValues();
            this.SetLampModeDependencies();
        }

        /// <summary>
        /// Handles the PropertyChanged event of the Device control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">
        /// The <see cref="System.ComponentModel.PropertyChangedEventArgs" /> instance containing the event data.
        /// </param>
        protected override void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.Device_PropertyChanged(sender, e);

            // Ordinal matches on device property names; each branch re-raises the view-model
            // properties derived from that device property.
            if (e.PropertyName.Equals("ActualIntensity", StringComparison.Ordinal))
            {
                this.OnPropertyChanged("Header");

                this.OnPropertyChanged("IsOn");
            }
            else if (e.PropertyName.Equals("LampMode", StringComparison.Ordinal))
            {
                // A change to the requested mode only re-syncs the boxes; LampMode is not raised
                // because its getter reads ActualLampMode.
                this.SetLampModeDependencies();
            }
            else if (e.PropertyName.Equals("ActualLampMode", StringComparison.Ordinal))
            {
                this.OnPropertyChanged("LampMode");

                this.SetLampModeDependencies();
            }
            else if (e.PropertyName.Equals("ActualLampActive", StringComparison.Ordinal))
            {
                this.OnPropertyChanged("IsActive");

                this.OnPropertyChanged("IsOn");
            }
            else if (e.PropertyName.Equals("Configuration", StringComparison.Ordinal))
            {
                // A new configuration can move MinPosition or MaxPosition, so the current
                // intensity is clamped again.
                this.EnforceValues();
            }
            else if (e.PropertyName.Equals("IsAlive", StringComparison.Ordinal))
            {
                this.OnPropertyChanged("IsActive");
                // IsActive and IsOn both include IsAlive, so both are refreshed when the device's
                // liveness changes.
                this.OnPropertyChanged("IsOn");
            }
        }

        /// <summary>
        /// Initializes the light path button information.
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            this.LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.Popup;
            // Unsubscribing before subscribing leaves exactly one handler attached if
            // initialisation runs more than once.
            this.LightPathButtonInformation.IconCreated -= this.LightPathButtonInformation_IconCreated;
            this.LightPathButtonInformation.IconCreated += this.LightPathButtonInformation_IconCreated;
            // ControlSource names the popup control as an assembly name and a type name separated
            // by a semicolon.
            this.LightPathButtonInformation.ControlSource =
                "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.LampControl";
            this.LightPathButtonInformation.AddIconSource(
                "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightLampHalogen");
            this.LightPathButtonInformation.PopupHeadline = "Lamp";
        }

        private void LightPathButtonInformation_IconCreated(object sender, EventArgs e)
        {
            // The event is raised for each created icon; only the halogen lamp icon is bound.
            PathofLightLampHalogen pathOfLightLampHalogen = sender as PathofLightLampHalogen;
            if (pathOfLightLampHalogen == null)
            {
                return;
            }

            // Binds the icon's IsOn dependency property to this view-model's IsOn, which stays
            // current through the notifications raised in Device_PropertyChanged.
            Binding binding = new Binding();
            binding.Source = this;
            binding.Path = new PropertyPath("IsOn", new object[0]);
            pathOfLightLampHalogen.SetBinding(PathofLightLampHalogen.IsOnProperty, binding);
        }

        private void EnforceValues()
        {
            // Clamps only for a live device once the microscope is initialised; otherwise
            // out-of-range values are left as they are.
            if (this.IsAlive && DeviceManager.Instance.IsMicroscopeInitialized)
            {
                if (Intensity < Configuration.MinPosition || Intensity > Configuration.MaxPosition)
                {
                    // Clamps into [MinPosition, MaxPosition]: with min 0 and max 12, an intensity
                    // of 15 becomes 12 and -2 becomes 0.
                    double newIntensity = Math.Max(Configuration.MinPosition, Math.Min(Intensity, Configuration.MaxPosition));

                    // Writes the clamped value, formatted invariantly, to the parameter found with
                    // flag false and marks it InternallyChanged; a missing parameter is skipped.
                    Parameter intensityParameter = this.Device.FindParameter(this.Device.ComponentId, "Intensity", false);
                    if (intensityParameter != null)
                    {
                        intensityParameter.Value = PropertyConverter.GetInvariantStringFromDouble(newIntensity);
                        intensityParameter.Status = ParameterStatus.InternallyChanged;
                    }

                    // Makes the same write to the parameter found with flag true, so both entries
                    // hold the clamped value.
                    Parameter intensityOriginalParameter = this.Device.FindParameter(this.Device.ComponentId, "Intensity", true);
                    if (intensityOriginalParameter != null)
                    {
                        intensityOriginalParameter.Value = PropertyConverter.GetInvariantStringFromDouble(newIntensity);
                        intensityOriginalParameter.Status = ParameterStatus.InternallyChanged;
                    }
                }
            }
        }

        private void SetLampModeDependencies()
        {
            if (this.Device == null)
            {
                return;
            }

            // The sync compares the parameter's string value with the enum names; a missing
            // parameter or an unknown value falls back to Manual.
            Parameter labelParameter = this.Device.FindParameter(this.Device.ComponentId, "LampMode", false);
            if (labelParameter != null)
            {
                if (labelParameter.Value == LampMode.Manual.ToString())
                {
                    // Goes through the public setter, so checking a box can write the mode to the
                    // device and apply it when the mode differs.
                    this.IsManualChecked = true;
                }
                else if (labelParameter.Value == LampMode.Normal3200K.ToString())
                {
                    this.Is3200KChecked = true;
                }
                else if (labelParameter.Value == LampMode.Standby.ToString())
                {
                    this.IsStandbyChecked = true;
                }
                else
                {
                    this.IsManualChecked = true;
                }
            }
            else
            {
                this.IsManualChecked = true;
            }
        }

        private void SetIsManualChecked(bool value, bool callApply)
        {
            // Does nothing when the value is unchanged, which also stops the setters from
            // recursing endlessly as they clear each other.
            if (this.isManualChecked != value)
            {
                this.isManualChecked = value;
                this.OnPropertyChanged("IsManualChecked");

                // Only checking has side effects: the other two boxes are cleared and the mode is
                // switched; unchecking leaves the device untouched.
                if (this.isManualChecked)
                {
                    this.Is3200KChecked = false;
                    this.IsStandbyChecked = false;

                    // This check reads the reported ActualLampMode; SetLampMode then compares
                    // against the requested LampMode before writing.
                    if (this.LampMode != LampMode.Manual)
                    {
                        this.SetLampMode(LampMode.Manual, callApply);
                    }
                }
            }
        }

        private void SetIsStandbyChecked(bool value, bool callApply)
        {
            if (this.isStandbyChecked != value)
            {
                this.isStandbyChecked = value;
                this.OnPropertyChanged("IsStandbyChecked");

                if (this.isStandbyChecked)
                {
                    this.IsManualChecked = false;
                    this.Is3200KChecked = false;

                    if (this.LampMode != LampMode.Standby)
                    {
                        this.SetLampMode(LampMode.Standby, callApply);
                    }
                }
            }
        }

        private void SetIs3200KChecked(bool value, bool callApply)
        {
            if (this.is3200KChecked != value)
            {
                this.is3200KChecked = value;
                this.OnPropertyChanged("Is3200KChecked");

                if (this.is3200KChecked)
                {
                    this.IsManualChecked = false;
                    this.IsStandbyChecked = false;

                    if (this.LampMode != LampMode.Normal3200K)
                    {
                        this.SetLampMode(LampMode.Normal3200K, callApply);
                    }
                }
            }
        }

        private void SetLampMode(LampMode value, bool callApply)
        {
            // Writes only when the requested mode differs; with callApply false the change waits
            // for a later ApplyDevice call, such as the one in the Intensity setter.
            if (this.Device.LampMode != value)
            {
                this.Device.LampMode = value;

                if (callApply)
                {
                    this.ApplyDevice(false);
                }
            }
        }

        #endregion Public methods
    }
}

/*
 * Connects the incubation screen to an Incubation device object: each bindable property reads a
 * value the device reports back and writes a target value to the device, then calls ApplyDevice to
 * send it. When the device raises PropertyChanged for a reported value, Device_PropertyChanged
 * raises the change for the screen property that shows it, so reads and writes stay in step.
 * FillSubsettableParameters builds one parameter subset per available module channel from the
 * device's target parameter group, keyed by that channel's configured name, and then calls
 * CompleteFillSubsettableParameters. InitializeLightPathButtonInformation sets up the light path
 * button, its icon, its popup headline and the control that opens this screen.
 */
using System;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;
using DevicesComponentIds = Zenlelio.Micro.Devices.ComponentIds;

namespace Zenlelio.Micro.Devices.Compounds.ViewModels
{
    /// <summary>
    /// This is the view model for the Incubation.
    /// </summary>
    [DeviceViewModel("Incubation")]
    public class IncubationViewModel : SubsettableDeviceViewModel
    {
        #region ctor

        /// <summary>
        /// Adds no setup of its own; the device is supplied later through the Device property, so
        /// members that read Device must not be used before it is set.
        /// </summary>
        public IncubationViewModel()
            :
            base()
        {
        }

        #endregion ctor

        #region properties

        /// <summary>
        /// Property is used for the access to the device
        /// </summary>
        public new Incubation Device
        {
            get
            {
                // The new Device hides the base member with a typed view of the same object, so
                // nothing is stored twice. The cast throws InvalidCastException if the base holds
                // a device of another type, while a null base device gives null.
                return (Incubation)base.Device;
            }

            set
            {
                // Assigning through the base keeps a single backing object, so the base class and
                // this class always see the same device.
                base.Device = value;
            }
        }

        /// <summary>
        /// Configuration property
        /// </summary>
        public IncubationConfiguration Configuration
        {
            get
            {
                // Read from the device on every access rather than cached, so it follows a device
                // swap at once. It throws NullReferenceException while Device is null, which is
                // why FillSubsettableParameters checks Device before it reads Configuration.
                return Device.Configuration;
            }
        }
       
        #endregion properties

        #region event dispatching

        /// <summary>
        /// Called when a property of the device has changed.
        /// </summary>
        protected override void Device_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The base handler runs first so its own handling happens before the screen properties
            // below are refreshed.
            base.Device_PropertyChanged(sender, e);

            // Each device property whose name begins with Actual is forwarded as a change of the
            // screen property with the same name minus that prefix, because those screen getters
            // return the Actual values. The comparison is ordinal, so case must match exactly, and
            // only the first matching branch runs.
            if (e.PropertyName.Equals("ActualTemperatureModuleChannel1Temperature", StringComparison.Ordinal))
            {
                // For example, when the device reports ActualTemperatureModuleChannel1Temperature
                // changing from 36.5 to 37.0, bound views re-read
                // TemperatureModuleChannel1Temperature and show 37.0.
                OnPropertyChanged("TemperatureModuleChannel1Temperature");
            }
            else if (e.PropertyName.Equals("ActualTemperatureModuleChannel2Temperature", StringComparison.Ordinal))
            {
                OnPropertyChanged("TemperatureModuleChannel2Temperature");
            }
            else if (e.PropertyName.Equals("ActualTemperatureModuleChannel3Temperature", StringComparison.Ordinal))
            {
                OnPropertyChanged("TemperatureModuleChannel3Temperature");
            }
            else if (e.PropertyName.Equals("ActualTemperatureModuleChannel4Temperature", StringComparison.Ordinal))
            {
                OnPropertyChanged("TemperatureModuleChannel4Temperature");
            }
            else if (e.PropertyName.Equals("ActualOxygenModuleChannelConcentration", StringComparison.Ordinal))
            {
                // The oxygen and carbon dioxide branches forward concentration changes the same
                // way as the temperature branches above.
                OnPropertyChanged("OxygenModuleChannelConcentration");
            }
            else if (e.PropertyName.Equals("ActualCarbonDioxideModuleChannelConcentration", StringComparison.Ordinal))
            {
                OnPropertyChanged("CarbonDioxideModuleChannelConcentration");
            }
            else if (e.PropertyName.Equals("ActualAirHeaterModuleChannelTemperature", StringComparison.Ordinal))
            {
                OnPropertyChanged("AirHeaterModuleChannelTemperature");
            }
            else if (e.PropertyName.Equals("ActualTemperatureSwitchModuleChannel1Temperature", StringComparison.Ordinal))
            {
                OnPropertyChanged("TemperatureSwitchModuleChannel1Temperature");
            }
            else if (e.PropertyName.Equals("ActualTemperatureSwitchModuleChannel2Temperature", StringComparison.Ordinal))
            {
                OnPropertyChanged("TemperatureSwitchModuleChannel2Temperature");
            }
            else if (e.PropertyName.Equals("ActualTemperatureModuleChannel1Enabled", StringComparison.Ordinal))
            {
                // The Enabled flags follow the same pattern, so a checkbox bound to a channel
                // shows what the device reports rather than what was last requested.
                OnPropertyChanged("TemperatureModuleChannel1Enabled");
            }
            else if (e.PropertyName.Equals("ActualTemperatureModuleChannel2Enabled", StringComparison.Ordinal))
            {
                OnPropertyChanged("TemperatureModuleChannel2Enabled");
            }
            else if (e.PropertyName.Equals("ActualTemperatureModuleChannel3Enabled", StringComparison.Ordinal))
            {
                OnPropertyChanged("TemperatureModuleChannel3Enabled");
            }
            else if (e.PropertyName.Equals("ActualTemperatureModuleChannel4Enabled", StringComparison.Ordinal))
            {
                OnPropertyChanged("TemperatureModuleChannel4Enabled");
            }
            else if (e.PropertyName.Equals("ActualOxygenModuleChannelEnabled", StringComparison.Ordinal))
            {
                OnPropertyChanged("OxygenModuleChannelEnabled");
            }
            else if (e.PropertyName.Equals("ActualCarbonDioxideModuleChannelEnabled", StringComparison.Ordinal))
            {
                OnPropertyChanged("CarbonDioxideModuleChannelEnabled");
            }
            else if (e.PropertyName.Equals("ActualAirHeaterModuleChannelEnabled", StringComparison.Ordinal))
            {
                OnPropertyChanged("AirHeaterModuleChannelEnabled");
            }
            else if (e.PropertyName.Equals("ActualTemperatureSwitchModuleChannel1Enabled", StringComparison.Ordinal))
            {
                OnPropertyChanged("TemperatureSwitchModuleChannel1Enabled");
            }
            else if (e.PropertyName.Equals("ActualTemperatureSwitchModuleChannel2Enabled", StringComparison.Ordinal))
            {
                OnPropertyChanged("TemperatureSwitchModuleChannel2Enabled");
            }
            else if (e.PropertyName.Equals("ActualTemperatureSwitchModulePosition", StringComparison.Ordinal))
            {
                // The position is forwarded under the screen name, and the screen getter subtracts
                // one from the device value, so the shown position moves with each report.
                OnPropertyChanged("TemperatureSwitchModulePosition");
            }            
            else if (e.PropertyName.Equals("ActualTemperatureModuleCalibrationTemperature", StringComparison.Ordinal))
            {
                // A change of the calibration temperature refreshes Header, because the Header
                // getter builds its text from that value. Names not listed here, such as the fan
                // speeds, humidity and Current values, raise nothing from this override.
                OnPropertyChanged("Header");
            }
        }

        #endregion event dispatching
       
        #region method overrides

        /// <summary>
        /// Initializes the light path information.
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            // Defaultcontrol is chosen as the button behaviour; ControlSource below names the
            // control that is opened.
            LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.Defaultcontrol;
            // The string holds two parts split by a semicolon, in the same form as the icon source
            // below.
            LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Compounds.Controls.IncubationControl";

            // Removing the handler before adding it keeps exactly one subscription, so calling
            // this method more than once does not make the handler run several times per
            // IconCreated event.
            LightPathButtonInformation.IconCreated -= new EventHandler(LightPathButtonInformation_IconCreated);
            LightPathButtonInformation.IconCreated += new EventHandler(LightPathButtonInformation_IconCreated);
            // The icon is added after the handler is attached, so an IconCreated raised while
            // adding the icon source is not missed.
            LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightIncubation");

            // The popup headline is a fixed text that matches the name given in the
            // DeviceViewModel attribute.
            LightPathButtonInformation.PopupHeadline = "Incubation";
        }
        
        /// <summary>
        /// Find the device objects for the parameter subsets
        /// </summary>
        protected override void FillSubsettableParameters()
        {
            // call base implementation
            base.FillSubsettableParameters();

            // Check for object existence.
            if (Device == null
                || Configuration == null)
            {
                // Leaving here also skips CompleteFillSubsettableParameters, so without a device
                // or configuration only the base entries exist. Device is tested first so that
                // Configuration, which dereferences Device, is never read while Device is null.
                return;
            }

            // Air Heater Module Channel Feedback Parameter
            if (Configuration.AirHeaterModuleChannel != null
                && Configuration.AirHeaterModuleChannel.IsAvailable)
            {
                // A channel gets a subset only when its configuration entry exists and reports
                // IsAvailable, and the component id lookup finds a parameter collection; if any of
                // these fails, the channel is silently left out.
                ParameterCollection airHeaterChannelTemperatureParameters = Device.TargetParameterGroup.Find(DevicesComponentIds.IncubationAirHeaterChannel);
                if (airHeaterChannelTemperatureParameters != null)
                {
                    // The subset is stored under the channel's configured Name, so views look up a
                    // module's parameters by that name; two channels with the same Name would use
                    // the same key, and the later assignment in this method is the one that stays.
                    SubsettableParameters[Configuration.AirHeaterModuleChannel.Name] = new ParametersSubset(airHeaterChannelTemperatureParameters);
                }
            }

            //Carbon dioxide Module Channel Feedback Parameter
            if (Configuration.CarbonDioxideModuleChannel != null
                && Configuration.CarbonDioxideModuleChannel.IsAvailable)
            {
                // The carbon dioxide channel follows the same three checks as the air heater
                // above, using the CO2 channel component id.
                ParameterCollection carbonDioxideFeedbackParameters = Device.TargetParameterGroup.Find(DevicesComponentIds.IncubationCO2Channel);
                if (carbonDioxideFeedbackParameters != null)
                {
                    SubsettableParameters[Configuration.CarbonDioxideModuleChannel.Name] = new ParametersSubset(carbonDioxideFeedbackParameters);
                }
            }

            // Oxygen Module Channel Feedback Parameter
            if (Configuration.OxygenModuleChannel != null
                && Configuration.OxygenModuleChannel.IsAvailable)
            {
                // The oxygen channel is looked up with the O2 channel component id under the same
                // rules.
                ParameterCollection oxygenFeedbackParameters = Device.TargetParameterGroup.Find(DevicesComponentIds.IncubationO2Channel);
                if (oxygenFeedbackParameters != null)
                {
                    SubsettableParameters[Configuration.OxygenModuleChannel.Name] = new ParametersSubset(oxygenFeedbackParameters);
                }
            }

            // Temperature Switch Module Feedback Parameter
            if (Configuration.TemperaturSwitchModuleChanger != null
                && Configuration.TemperaturSwitchModuleChanger.IsAvailable)
            {
                // The switch itself, configured under TemperaturSwitchModuleChanger, has its own
                // subset, separate from the subsets of its two channels below.
                ParameterCollection temperatureSwitchParameters = Device.TargetParameterGroup.Find(DevicesComponentIds.IncubationTemperatureSwitch);
                if (temperatureSwitchParameters != null)
                {
                    // Keyed by the switch's own Name, so it does not collide with the channel
                    // entries unless the configured names are equal.
                    SubsettableParameters[Configuration.TemperaturSwitchModuleChanger.Name] = new ParametersSubset(temperatureSwitchParameters);
                }
            }

            // Temperature Switch Module Channel 1 Feedback Parameter
            if (Configuration.TemperatureSwitchModuleChannel1 != null
                && Configuration.TemperatureSwitchModuleChannel1.IsAvailable)
            {
                // Switch channels 1 and 2 each map to their own component id and get one subset
                // each.
                ParameterCollection temperatureSwitchChannel1Parameters = Device.TargetParameterGroup.Find(DevicesComponentIds.IncubationTemperatureSwitchChannel1);
                if (temperatureSwitchChannel1Parameters != null)
                {
                    SubsettableParameters[Configuration.TemperatureSwitchModuleChannel1.Name] = new ParametersSubset(temperatureSwitchChannel1Parameters);
                }
            }

            // Temperature Switch Module Channel 2 Feedback Parameter
            if (Configuration.TemperatureSwitchModuleChannel2 != null
                && Configuration.TemperatureSwitchModuleChannel2.IsAvailable)
            {
                ParameterCollection temperatureSwitchChannel2Parameters = Device.TargetParameterGroup.Find(DevicesComponentIds.IncubationTemperatureSwitchChannel2);
                if (temperatureSwitchChannel2Parameters != null)
                {
                    SubsettableParameters[Configuration.TemperatureSwitchModuleChannel2.Name] = new ParametersSubset(temperatureSwitchChannel2Parameters);
                }
            }

            // Temperature Module Channel 1 Feedback Parameter
            if (Configuration.TemperatureModuleChannel1 != null
                && Configuration.TemperatureModuleChannel1.IsAvailable)
            {
                // The four temperature channels are handled one by one in the same way, so a
                // device with only two available channels gets only two temperature subsets.
                ParameterCollection temperatureFeedbackChannel1Parameters = Device.TargetParameterGroup.Find(DevicesComponentIds.IncubationTemperatureChannel1);
                if (temperatureFeedbackChannel1Parameters != null)
                {
                    SubsettableParameters[Configuration.TemperatureModuleChannel1.Name] = new ParametersSubset(temperatureFeedbackChannel1Parameters);
                }
            }

            // Temperature Module Channel 2 Feedback Parameter
            if (Configuration.TemperatureModuleChannel2 != null
                && Configuration.TemperatureModuleChannel2.IsAvailable)
            {
                ParameterCollection temperatureFeedbackChannel2Parameters = Device.TargetParameterGroup.Find(DevicesComponentIds.IncubationTemperatureChannel2);
                if (temperatureFeedbackChannel2Parameters != null)
                {
                    SubsettableParameters[Configuration.TemperatureModuleChannel2.Name] = new ParametersSubset(temperatureFeedbackChannel2Parameters);
                }
            }

            // Temperature Module Channel 3 Feedback Parameter
            if (Configuration.TemperatureModuleChannel3 != null
                && Configuration.TemperatureModuleChannel3.IsAvailable)
            {
                ParameterCollection temperatureFeedbackChannel3Parameters = Device.TargetParameterGroup.Find(DevicesComponentIds.IncubationTemperatureChannel3);
                if (temperatureFeedbackChannel3Parameters != null)
                {
                    SubsettableParameters[Configuration.TemperatureModuleChannel3.Name] = new ParametersSubset(temperatureFeedbackChannel3Parameters);
                }
            }

            // Temperature Module Channel 4 Feedback Parameter
            if (Configuration.TemperatureModuleChannel4 != null
                && Configuration.TemperatureModuleChannel4.IsAvailable)
            {
                ParameterCollection temperatureFeedbackChannel4Parameters = Device.TargetParameterGroup.Find(DevicesComponentIds.IncubationTemperatureChannel4);
                if (temperatureFeedbackChannel4Parameters != null)
                {
                    SubsettableParameters[Configuration.TemperatureModuleChannel4.Name] = new ParametersSubset(temperatureFeedbackChannel4Parameters);
                }
            }		

            // Called last, after every available channel has been added, so the base class sees
            // the complete set.
            CompleteFillSubsettableParameters();
        }
        
        #endregion method overrides

        #region event handlers

        /// <summary>
        /// Attached in InitializeLightPathButtonInformation and runs when the light path button
        /// raises IconCreated.
        /// </summary>
        private void LightPathButtonInformation_IconCreated(object sender, EventArgs e)
        {
            // The as cast yields null instead of throwing when the sender is not a
            // PathOfLightIncubation icon.
            Zenlelio.Micro.Resources.Icons.PathOfLightIncubation icon = sender as Zenlelio.Micro.Resources.Icons.PathOfLightIncubation;
        }

        #endregion event handlers

        #region device properties

        // target properties

        /// <summary>
        /// Gets the actual value of the TemperatureModuleChannel1 Enabled
        /// Gets or sets the value for the target TemperatureModuleChannel1 Enabled.
        /// </summary>
        /// <value>The TemperatureModuleChannel1 Enabled.</value>
        public bool TemperatureModuleChannel1Enabled
        {
            get
            {
                // The getter shows the state the device reports, not the requested one, so right
                // after a set the screen may show the old value until the device reports the
                // change and Device_PropertyChanged refreshes it.
                return Device.ActualTemperatureModuleChannel1Enabled;
            }

            set
            {
                // The new value is compared with the stored target, not with the reported value,
                // so setting the same target twice sends only once. For example, with target true
                // and actual false, setting true again does nothing.
                if (Device.TemperatureModuleChannel1Enabled != value)
                {
                    // The target is written first so that ApplyDevice sends the new value.
                    Device.TemperatureModuleChannel1Enabled = value;
                    // Every setter in this class calls ApplyDevice(false) only when its target
                    // actually changed.
                    ApplyDevice(false);
                }
            }
        }

        /// <summary>
        /// Gets the actual value of the TemperatureModuleChannel1 Temperature
        /// Gets or sets the value for the target TemperatureModuleChannel1 Temperature.
        /// </summary>
        /// <value>The TemperatureModuleChannel1 Temperature.</value>
        public double TemperatureModuleChannel1Temperature
        {
            get
            {
                // Shows the reported temperature; the target written by the setter is kept on the
                // device under the name without the Actual prefix.
                return Device.ActualTemperatureModuleChannel1Temperature;
            }

            set
            {
                // Exact double comparison: setting 37.0 while the target is 37.0 sends nothing,
                // but 37.0000001 counts as a change and is applied.
                if (Device.TemperatureModuleChannel1Temperature != value)
                {
                    Device.TemperatureModuleChannel1Temperature = value;
                    ApplyDevice(false);
                }
            }
        }
        
        /// <summary>
        /// Gets the actual value of the TemperatureModuleChannel2 Enabled
        /// Gets or sets the value for the target TemperatureModuleChannel2 Enabled.
        /// </summary>
        /// <value>The TemperatureModuleChannel2 Enabled.</value>
        public bool TemperatureModuleChannel2Enabled
        {
            get
            {
                return Device.ActualTemperatureModuleChannel2Enabled;
            }

            set
            {
                if (Device.TemperatureModuleChannel2Enabled != value)
                {
                    Device.TemperatureModuleChannel2Enabled = value;
                    // Channel 2 follows the same read-actual, write-target pattern as channel 1.
                    ApplyDevice(false);
                }
            }
        }

        /// <summary>
        /// Gets the actual value of the TemperatureModuleChannel2 Temperature
        /// Gets or sets the value for the target TemperatureModuleChannel2 Temperature.
        /// </summary>
        /// <value>The TemperatureModuleChannel2 Temperature.</value>
        public double TemperatureModuleChannel2Temperature
        {
            get
            {
                return Device.ActualTemperatureModuleChannel2Temperature;
            }

            set
            {
                if (Device.TemperatureModuleChannel2Temperature != value)
                {
                    Device.TemperatureModuleChannel2Temperature = value;
                    // As with channel 1, the screen keeps showing the old reported temperature
                    // until the device reports the new one.
                    ApplyDevice(false);
                }
            }
        }
        
        /// <summary>
        /// Gets the actual value of the TemperatureModuleChannel3 Enabled
        /// Gets or sets the value for the target TemperatureModuleChannel3 Enabled.
        /// </summary>
        /// <value>The TemperatureModuleChannel3 Enabled.</value>
        public bool TemperatureModuleChannel3Enabled
        {
            get
            {
                return Device.ActualTemperatureModuleChannel3Enabled;
            }

            set
            {
                if (Device.TemperatureModuleChannel3Enabled != value)
                {
                    Device.TemperatureModuleChannel3Enabled = value;
                    ApplyDevice(false);
                }
            }
        }

        /// <summary>
        /// Gets the actual value of the TemperatureModuleChannel3 Temperature
        /// Gets or sets the value for the target TemperatureModuleChannel3 Temperature.
        /// </summary>
        /// <value>The TemperatureModuleChannel3 Temperature.</value>
        public double TemperatureModuleChannel3Temperature
        {
            get
            {
                return Device.ActualTemperatureModuleChannel3Temperature;
            }

            set
            {
                if (Device.TemperatureModuleChannel3Temperature != value)
                {
                    Device.TemperatureModuleChannel3Temperature = value;
                    // Channel 3's temperature is applied only when it differs from the current
                    // target.
                    ApplyDevice(false);
                }
            }
        }
        
        /// <summary>
        /// Gets the actual value of the TemperatureModuleChannel4 Enabled
        /// Gets or sets the value for the target TemperatureModuleChannel4 Enabled.
        /// </summary>
        /// <value>The TemperatureModuleChannel4 Enabled.</value>
        public bool TemperatureModuleChannel4Enabled
        {
            get
            {
                return Device.ActualTemperatureModuleChannel4Enabled;
            }

            set
            {
                if (Device.TemperatureModuleChannel4Enabled != value)
                {
                    Device.TemperatureModuleChannel4Enabled = value;
                    ApplyDevice(false);
                }
            }
        }

        /// <summary>
        /// Gets the actual value of the TemperatureModuleChannel4 Temperature
        /// Gets or sets the value for the target TemperatureModuleChannel4 Temperature.
        /// </summary>
        /// <value>The TemperatureModuleChannel4 Temperature.</value>
        public double TemperatureModuleChannel4Temperature
        {
            get
            {
                return Device.ActualTemperatureModuleChannel4Temperature;
            }

            set
            {
                if (Device.TemperatureModuleChannel4Temperature != value)
                {
                    Device.TemperatureModuleChannel4Temperature = value;
                    // Channel 4 completes the four temperature channels that
                    // Device_PropertyChanged forwards.
                    ApplyDevice(false);
                }
            }
        }
        
        /// <summary>
        /// Gets the actual value of the OxygenModuleChannel Enabled
        /// Gets or sets the value for the target OxygenModuleChannel Enabled.
        /// </summary>
        /// <value>The OxygenModuleChannel Enabled.</value>
        public bool OxygenModuleChannelEnabled
        {
            get
            {
                return Device.ActualOxygenModuleChannelEnabled;
            }

            set
            {
                if (Device.OxygenModuleChannelEnabled != value)
                {
                    Device.OxygenModuleChannelEnabled = value;
                    // The oxygen enable flag follows the same pattern as the temperature channels.
                    ApplyDevice(false);
                }
            }
        }

        /// <summary>
        /// Gets the actual value of the OxygenModuleChannel Concentration
        /// Gets or sets the value for the target OxygenModuleChannel Concentration.
        /// </summary>
        /// <value>The OxygenModuleChannel Concentration.</value>
        public double OxygenModuleChannelConcentration
        {
            get
            {
                return Device.ActualOxygenModuleChannelConcentration;
            }

            set
            {
                if (Device.OxygenModuleChannelConcentration != value)
                {
                    Device.OxygenModuleChannelConcentration = value;
                    // The concentration target is sent only when it differs from the last target;
                    // the shown value comes from the reported concentration.
                    ApplyDevice(false);
                }
            }
        }
        
        /// <summary>
        /// Gets the actual value of the CarbonDioxideModuleChannel Enabled
        /// Gets or sets the value for the target CarbonDioxideModuleChannel Enabled.
        /// </summary>
        /// <value>The CarbonDioxideModuleChannel Enabled.</value>
        public bool CarbonDioxideModuleChannelEnabled
        {
            get
            {
                return Device.ActualCarbonDioxideModuleChannelEnabled;
            }

            set
            {
                if (Device.CarbonDioxideModuleChannelEnabled != value)
                {
                    Device.CarbonDioxideModuleChannelEnabled = value;
                    // The carbon dioxide enable flag is forwarded by Device_PropertyChanged like
                    // the other Enabled flags.
                    ApplyDevice(false);
                }
            }
        }

        /// <summary>
        /// Gets the actual value of the CarbonDioxideModuleChannel Concentration
        /// Gets or sets the value for the target CarbonDioxideModuleChannel Concentration.
        /// </summary>
        /// <value>The CarbonDioxideModuleChannel Concentration.</value>
        public double CarbonDioxideModuleChannelConcentration
        {
            get
            {
                return Device.ActualCarbonDioxideModuleChannelConcentration;
            }

            set
            {
                if (Device.CarbonDioxideModuleChannelConcentration != value)
                {
                    Device.CarbonDioxideModuleChannelConcentration = value;
                    // Shows the reported carbon dioxide concentration, refreshed by the matching
                    // Actual branch in Device_PropertyChanged.
                    ApplyDevice(false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the value for the target CarbonDioxideModule Fan Speed.
        /// </summary>
        /// <value>The CarbonDioxideModule Fan Speed.</value>
        public double CarbonDioxideModuleFanSpeed
        {
            get
            {
                // Unlike the channel properties, this getter returns the target fan speed, so a
                // bound control shows what was requested; the reported speed is read through
                // ActualCarbonDioxideModuleFanSpeed.
                return Device.CarbonDioxideModuleFanSpeed;
            }

            set
            {
                if (Device.CarbonDioxideModuleFanSpeed != value)
                {
                    Device.CarbonDioxideModuleFanSpeed = value;
                    // The same change check and ApplyDevice call as the channel setters, so an
                    // unchanged fan speed is not sent again.
                    ApplyDevice(false);
                }
            }
        }

        /// <summary>
        /// Gets the actual value of the CarbonDioxideModuleFanSpeed
        /// </summary>
        public double ActualCarbonDioxideModuleFanSpeed
        {
            get
            {
                // Read-only view of the reported fan speed; Device_PropertyChanged in this class
                // raises no change for it.
                return Device.ActualCarbonDioxideModuleFanSpeed;
            }
        }
        
        /// <summary>
        /// Gets the actual value of the AirHeaterModuleChannel Enabled
        /// Gets or sets the value for the target AirHeaterModuleChannel Enabled.
        /// </summary>
        /// <value>The AirHeaterModuleChannel Enabled.</value>
        public bool AirHeaterModuleChannelEnabled
        {
            get
            {
                return Device.ActualAirHeaterModuleChannelEnabled;
            }

            set
            {
                if (Device.AirHeaterModuleChannelEnabled != value)
                {
                    Device.AirHeaterModuleChannelEnabled = value;
                    // The air heater enable flag is forwarded like the other module flags.
                    ApplyDevice(false);
                }
            }
        }

        /// <summary>
        /// Gets the actual value of the AirHeaterModuleChannel Temperature
        /// Gets or sets the value for the target AirHeaterModuleChannel Temperature.
        /// </summary>
        /// <value>The AirHeaterModuleChannel Temperature.</value>
        public double AirHeaterModuleChannelTemperature
        {
            get
            {
                return Device.ActualAirHeaterModuleChannelTemperature;
            }

            set
            {
                if (Device.AirHeaterModuleChannelTemperature != value)
                {
                    Device.AirHeaterModuleChannelTemperature = value;
                    // Shows the reported air heater temperature and writes the target temperature.
                    ApplyDevice(false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the value for the target AirHeaterModule Fan Speed.
        /// </summary>
        /// <value>The AirHeaterModule Fan Speed.</value>
        public double AirHeaterModuleFanSpeed
        {
            get
            {
                // Like the carbon dioxide fan, the getter returns the target speed, not the
                // reported one.
                return Device.AirHeaterModuleFanSpeed;
            }

            set
            {
                if (Device.AirHeaterModuleFanSpeed != value)
                {
                    Device.AirHeaterModuleFanSpeed = value;
                    ApplyDevice(false);
                }
            }
        }

        /// <summary>
        /// Gets the actual value of the AirHeaterModuleFanSpeed
        /// </summary>
        public double ActualAirHeaterModuleFanSpeed
        {
            get
            {
                // Read-only view of the reported air heater fan speed, with no change event raised
                // from this class.
                return Device.ActualAirHeaterModuleFanSpeed;
            }
        }
        
        /// <summary>
        /// Gets the actual value of the TemperatureSwitchModuleChannel1 Enabled
        /// Gets or sets the value for the target TemperatureSwitchModuleChannel1 Enabled.
        /// </summary>
        /// <value>The TemperatureSwitchModuleChannel1 Enabled.</value>
        public bool TemperatureSwitchModuleChannel1Enabled
        {
            get
            {
                return Device.ActualTemperatureSwitchModuleChannel1Enabled;
            }

            set
            {
                if (Device.TemperatureSwitchModuleChannel1Enabled != value)
                {
                    Device.TemperatureSwitchModuleChannel1Enabled = value;
                    // Switch channel 1's enable flag is applied only when the target changes.
                    ApplyDevice(false);
                }
            }
        }

        /// <summary>
        /// Gets the actual value of the TemperatureSwitchModuleChannel1 Temperature
        /// Gets or sets the value for the target TemperatureSwitchModuleChannel1 Temperature.
        /// </summary>
        /// <value>The TemperatureSwitchModuleChannel1 Temperature.</value>
        public double TemperatureSwitchModuleChannel1Temperature
        {
            get
            {
                return Device.ActualTemperatureSwitchModuleChannel1Temperature;
            }

            set
            {
                if (Device.TemperatureSwitchModuleChannel1Temperature != value)
                {
                    Device.TemperatureSwitchModuleChannel1Temperature = value;
                    // Switch channel temperatures follow the same read-actual, write-target
                    // pattern as the temperature module channels.
                    ApplyDevice(false);
                }
            }
        }
        
        /// <summary>
        /// Gets the actual value of the TemperatureSwitchModuleChannel2 Enabled
        /// Gets or sets the value for the target TemperatureSwitchModuleChannel2 Enabled.
        /// </summary>
        /// <value>The TemperatureSwitchModuleChannel2 Enabled.</value>
        public bool TemperatureSwitchModuleChannel2Enabled
        {
            get
            {
                return Device.ActualTemperatureSwitchModuleChannel2Enabled;
            }

            set
            {
                if (Device.TemperatureSwitchModuleChannel2Enabled != value)
                {
                    Device.TemperatureSwitchModuleChannel2Enabled = value;
                    ApplyDevice(false);
                }
            }
        }

        /// <summary>
        /// Gets the actual value of the TemperatureSwitchModuleChannel2 Temperature
        /// Gets or sets the value for the target TemperatureSwitchModuleChannel2 Temperature.
        /// </summary>
        /// <value>The TemperatureSwitchModuleChannel2 Temperature.</value>
        public double TemperatureSwitchModuleChannel2Temperature
        {
            get
            {
                return Device.ActualTemperatureSwitchModuleChannel2Temperature;
            }

            set
            {
                if (Device.TemperatureSwitchModuleChannel2Temperature != value)
                {
                    Device.TemperatureSwitchModuleChannel2Temperature = value;
                    // Channel 2 of the switch is forwarded by Device_PropertyChanged like channel
                    // 1.
                    ApplyDevice(false);
                }
            }
        }
            
        /// <summary>
        /// Gets the actual zero-based TemperatureSwitchModule Position
        /// Gets or sets the value for the target Position.
        /// </summary>
        public double TemperatureSwitchModulePosition
        {
            get
            {
                // The device counts positions from one while the screen counts from zero, so a
                // reported position of 1.0 is shown as 0.0 and 3.0 as 2.0.
                return Device.ActualTemperatureSwitchModulePosition - 1.0;
            }

            set
            {
                // The one is added back before comparing and writing, so selecting screen position
                // 2.0 sets device position 3.0, and nothing is sent if the target already equals
                // 3.0.
                if (Device.TemperatureSwitchModulePosition != (value + 1.0))
                {
                    Device.TemperatureSwitchModulePosition = (value + 1.0);
                    ApplyDevice(false);
                }
            }
        }
        
        /// <summary>
        /// Gets the actual value of the TemperatureModule Calibration Temperature
        /// </summary>
        public double ActualTemperatureModuleCalibrationTemperature
        {
            get
            {
                // Read-only view of the reported calibration temperature; its changes reach the
                // screen only as a change of Header.
                return Device.ActualTemperatureModuleCalibrationTemperature;
            }
        }

        /// <summary>
        /// Gets the actual value of the TemperatureModule Humidity Concentration
        /// </summary>
        public double ActualTemperatureModuleHumidityConcentration
        {
            get
            {
                // Read-only view of the reported humidity, for which this class raises no change
                // event.
                return Device.ActualTemperatureModuleHumidityConcentration;
            }
        }

        // feedback properties

        /// <summary>
        /// Gets the current value of the TemperatureModuleChannel1 Temperature
        /// </summary>
        public double CurrentTemperatureModuleChannel1Temperature
        {
            get
            {
                // The Current values are read-only feedback taken straight from the device, kept
                // apart from the Actual values that back the editable properties.
                return Device.CurrentTemperatureModuleChannel1Temperature;
            }
        }

        /// <summary>
        /// Gets the current value of the TemperatureModuleChannel2 Temperature
        /// </summary>
        public double CurrentTemperatureModuleChannel2Temperature
        {
            get
            {
                return Device.CurrentTemperatureModuleChannel2Temperature;
            }
        }

        /// <summary>
        /// Gets the current value of the TemperatureModuleChannel3 Temperature
        /// </summary>
        public double CurrentTemperatureModuleChannel3Temperature
        {
            get
            {
                return Device.CurrentTemperatureModuleChannel3Temperature;
            }
        }

        /// <summary>
        /// Gets the current value of the TemperatureModuleChannel4 Temperature
        /// </summary>
        public double CurrentTemperatureModuleChannel4Temperature
        {
            get
            {
                return Device.CurrentTemperatureModuleChannel4Temperature;
            }
        }

        /// <summary>
        /// Gets the current value of the OxygenModuleChannel Concentration
        /// </summary>
        public double CurrentOxygenModuleChannelConcentration
        {
            get
            {
                // Current concentrations are read from the device on every access and are not
                // raised from Device_PropertyChanged in this class.
                return Device.CurrentOxygenModuleChannelConcentration;
            }
        }

        /// <summary>
        /// Gets the current value of the CarbonDioxideModuleChannel Concentration
        /// </summary>
        public double CurrentCarbonDioxideModuleChannelConcentration
        {
            get
            {
                return Device.CurrentCarbonDioxideModuleChannelConcentration;
            }
        }

        /// <summary>
        /// Gets the current value of the AirHeaterModuleChannel Temperature
        /// </summary>
        public double CurrentAirHeaterModuleChannelTemperature
        {
            get
            {
                // The air heater feedback is read straight from the device in the same way.
                return Device.CurrentAirHeaterModuleChannelTemperature;
            }
        }

        /// <summary>
        /// Gets the current value of the TemperatureSwitchModuleChannel1 Temperature
        /// </summary>
        public double CurrentTemperatureSwitchModuleChannel1Temperature
        {
            get
            {
                return Device.CurrentTemperatureSwitchModuleChannel1Temperature;
            }
        }

        /// <summary>
        /// Gets the current value of the TemperatureSwitchModuleChannel2 Temperature
        /// </summary>
        public double CurrentTemperatureSwitchModuleChannel2Temperature
        {
            get
            {
                // The last of the feedback values, again a plain read from the device.
                return Device.CurrentTemperatureSwitchModuleChannel2Temperature;
            }
        }
        
        /// <summary>
        /// Header of the main expander element
        /// </summary>
        public override string Header
        {
            get
            {
                // The header always shows the reported calibration temperature, whether or not any
                // channel is enabled.
                double temperature = Device.ActualTemperatureModuleCalibrationTemperature;

                string settemperature = string.Empty;
                // double.ToString uses the current culture and drops trailing zeros, so 37.0
                // becomes "37°C" and 36.5 becomes "36.5°C", or "36,5°C" under a culture with a
                // comma decimal separator.
                settemperature = temperature.ToString() + "°C";
                return settemperature;
            }
        }
        
        #endregion device properties
    }
}

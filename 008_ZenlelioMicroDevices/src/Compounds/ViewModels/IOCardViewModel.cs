/*
 * Wraps an IO card device for the UI. The card view model turns each of the device's four port
 * lists into a read-only collection of per-port wrapper view models, and rebuilds a list whenever
 * the device reports that list or its configuration changed. Each wrapper reads from and writes to
 * one port entry and re-raises that entry's property changes under the same name. After a user
 * edit, a wrapper calls back through a PropertySetDelegate into the card view model's ApplyDevice
 * with timedApply true. Separately, the card view model groups each configured output's device
 * parameters into subsets keyed by the port labels.
 */
namespace Zenlelio.Micro.Devices.Compounds.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using Zenlelio.Micro;
    using Zenlelio.Micro.Devices.MtbRt;
    using Zenlelio.Micro.Devices.ViewModels;
    using Zenlelio.Micro.Reflection;

    /// <summary>
    /// IO card device view model.
    /// </summary>
    [DeviceViewModel("IOCard")]
    public class IOCardViewModel : SubsettableDeviceViewModel
    {
        #region Private Members
        /// <summary>
        /// Private member of portModes property.
        /// </summary>
        private static MetadataListItemCollection portModes;

        /// <summary>
        /// The read-only analog-out port collection.
        /// </summary>
        private ReadOnlyObservableCollection<AnalogOutEntryViewModel> analogOuts;

        /// <summary>
        /// The read-only analog-in port collection.
        /// </summary>
        private ReadOnlyObservableCollection<AnalogInEntryViewModel> analogIns;

        /// <summary>
        /// The read-only digital-out port collection.
        /// </summary>
        private ReadOnlyObservableCollection<DigitalOutEntryViewModel> digitalOuts;

        /// <summary>
        /// The read-only digital-in port collection.
        /// </summary>
        private ReadOnlyObservableCollection<DigitalInEntryViewModel> digitalIns;
        #endregion

        #region Properties
        /// <summary>
        /// Gets a list of port modes to be shown in the UI.
        /// </summary>
        /// <value>The list of port modes.</value>
        public static MetadataListItemCollection PortModes
        {
            get
            {
                // Built on first read and then cached in a static field, so every IOCardViewModel
                // shares one collection. Each item pairs a PortMode value with display text and a
                // further string, in the order rising edge, falling edge, pulse.
                if (portModes == null)
                {
                    portModes = new MetadataListItemCollection();
                    portModes.Add(new MetadataListItem(IOCard.PortMode.RisingEdge, "Rising Edge", "IOCardControl_RisingEdge"));
                    portModes.Add(new MetadataListItem(IOCard.PortMode.FallingEdge, "Falling Edge", "IOCardControl_FallingEdge"));
                    portModes.Add(new MetadataListItem(IOCard.PortMode.Pulse, "Pulse", "IOCardControl_Pulse"));
                }

                return portModes;
            }
        }

        /// <summary>
        /// Gets or sets the device.
        /// </summary>
        /// <value>The device.</value>
        public new IOCard Device
        {
            // Hides the base Device with a typed view. The cast yields null when no device is set
            // and throws InvalidCastException if the base holds a device that is not an IOCard.
            get { return (IOCard)base.Device; }
            set { base.Device = value; }
        }

        /// <summary>
        /// Gets the configuration.
        /// </summary>
        /// <value>The configuration.</value>
        public IOCardConfiguration Configuration
        {
            // Reads straight through Device, so it throws NullReferenceException while no device
            // is set; Header depends on it in the same way.
            get { return this.Device.Configuration; }
        }

        /// <summary>
        /// Gets the header that shall be used to display the device in UI.
        /// </summary>
        /// <value>The header.</value>
        public override string Header
        {
            // The UI title is the configured card name rather than a fixed text.
            get { return Configuration.Name; }
        }

        /// <summary>
        /// Gets the read-only digital-in port collection.
        /// </summary>
        public ReadOnlyObservableCollection<DigitalInEntryViewModel> DigitalIns
        {
            // Null, not empty, whenever the device has no digital inputs, because FillDigitalIns
            // stores null in that case; bindings must cope with a null source, and the same holds
            // for the other three port collections.
            get { return this.digitalIns; }
        }

        /// <summary>
        /// Gets the read-only digital-out port collection.
        /// </summary>
        public ReadOnlyObservableCollection<DigitalOutEntryViewModel> DigitalOuts
        {
            get { return this.digitalOuts; }
        }

        /// <summary>
        /// Gets the read-only analog-in port collection.
        /// </summary>
        public ReadOnlyObservableCollection<AnalogInEntryViewModel> AnalogIns
        {
            get { return this.analogIns; }
        }

        /// <summary>
        /// Gets the read-only analog-out port collection.
        /// </summary>
        public ReadOnlyObservableCollection<AnalogOutEntryViewModel> AnalogOuts
        {
            get { return this.analogOuts; }
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Override to successively initialize the LightPathButtonInformation.
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            // A click on the light-path button opens a popup. ControlSource and the icon source
            // are passed as semicolon-separated strings, and PopupHeadline is the popup's title.
            this.LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.PopupOnClick;
            this.LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Compounds.Controls.IOCardControl";
            this.LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.TilesAnchorCenter");
            this.LightPathButtonInformation.PopupHeadline = "IO Card";
        }

        /// <summary>
        /// Called when the Device has changed in order to hook up to events and initialize required data structures
        /// </summary>
        protected override void OnDeviceChanged()
        {
            // The base call comes first. With no device each fill below sets its collection to null.
            base.OnDeviceChanged();

            // All four lists are rebuilt, inputs included. Each fill touches only its own field
            // and raises only its own property name, so the order of these calls does not matter.
            this.FillAnalogOuts();
            this.FillAnalogIns();
            this.FillDigitalOuts();
            this.FillDigitalIns();
        }

        /// <summary>
        /// Called for any property change on the device
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">Event arguments</param>
        protected override void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.Device_PropertyChanged(sender, e);

            // An empty name, meaning all properties changed, or a configuration change rebuilds
            // only the two output lists and returns. The input lists are rebuilt only by their own
            // names or by OnDeviceChanged.
            if (e.PropertyName == String.Empty || e.PropertyName == "Configuration")
            {
                this.FillAnalogOuts();
                this.FillDigitalOuts();
                return;
            }

            // If one of the collections has changed, update it.
            if (e.PropertyName == "DigitalOuts")
            {
                // Each name rebuilds only its own list. For example, a change named AnalogIns
                // reaches just FillAnalogIns, and names matching none of the four change nothing
                // here.
                this.FillDigitalOuts();
            }
            else if (e.PropertyName == "AnalogOuts")
            {
                this.FillAnalogOuts();
            }
            else if (e.PropertyName == "DigitalIns")
            {
                this.FillDigitalIns();
            }
            else if (e.PropertyName == "AnalogIns")
            {
                this.FillAnalogIns();
            }
        }

        /// <summary>
        /// Fills the subsettable parameter structures in a customized way.
        /// This includes the digital-out and analog-out port parameters.
        /// </summary>
        protected override void FillSubsettableParameters()
        {
            // Base subsets are filled first; the output subsets below are then stored into the
            // same SubsettableParameters under each port's configured label.
            base.FillSubsettableParameters();

            // Parameters are looked up only on a live device. Otherwise no output subsets are
            // added, but CompleteFillSubsettableParameters still runs at the end.
            if (this.Device != null && this.Device.IsAlive)
            {
                // The loop count comes from the configured labels, not from the device's port
                // list, and parameter names are 1-based. Index 0 looks up DigitalOutMode1 and
                // DigitalOutDelay1; index 2 looks up DigitalOutMode3 and DigitalOutDelay3.
                for (int index = 0; index < this.Configuration.DigitalOutLabels.Count; index++)
                {
                    ParameterCollection parameters = new ParameterCollection(ComponentIds.IOCard);
                    // A null result is skipped, so a subset can end up with only the mode, only
                    // the delay or nothing, yet its label still gets an entry.
                    Parameter parameter = this.Device.FindParameter(ComponentIds.IOCard, "DigitalOutMode" + (index + 1), false);
                    if (parameter != null)
                    {
                        parameters.Add(parameter);
                    }
                    parameter = this.Device.FindParameter(ComponentIds.IOCard, "DigitalOutDelay" + (index + 1), false);
                    if (parameter != null)
                    {
                        parameters.Add(parameter);
                    }

                    // Each subset wraps its own new ParameterCollection, so subsets for different
                    // labels never share a collection.
                    this.SubsettableParameters[this.Configuration.DigitalOutLabels[index]] = new ParametersSubset(parameters);
                }

                // Analog outputs follow the same scheme with one parameter each: index 0 looks up
                // AnalogOut1 and index 1 looks up AnalogOut2.
                for (int index = 0; index < this.Configuration.AnalogOutLabels.Count; index++)
                {
                    ParameterCollection parameters = new ParameterCollection(ComponentIds.IOCard);
                    Parameter parameter = this.Device.FindParameter(ComponentIds.IOCard, "AnalogOut" + (index + 1), false);
                    if (parameter != null)
                    {
                        parameters.Add(parameter);
                    }

                    this.SubsettableParameters[this.Configuration.AnalogOutLabels[index]] = new ParametersSubset(parameters);
                }
            }

            // Runs on every path, including a missing or dead device, once all subsets are in
            // place.
            this.CompleteFillSubsettableParameters();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Fills the analog out collection if an analog-out port is valid
        /// </summary>
        private void FillAnalogOuts()
        {
            // A missing device, a null list or an empty list all give a null collection, not an
            // empty one. The change is still announced, so bindings drop the old list.
            if (this.Device == null || this.Device.AnalogOuts == null || this.Device.AnalogOuts.Count == 0)
            {
                this.analogOuts = null;
                this.OnPropertyChanged("AnalogOuts");
                return;
            }

            // A fresh collection and fresh wrappers are built on every call instead of updating
            // the previous ones. Anything holding an old entry view model keeps an object that is
            // no longer shown.
            ObservableCollection<AnalogOutEntryViewModel> entries = new ObservableCollection<AnalogOutEntryViewModel>();
            foreach (AnalogOutEntry portEntry in this.Device.AnalogOuts)
            {
                AnalogOutEntryViewModel entry = new AnalogOutEntryViewModel(portEntry);
                // Edits made through the wrapper reach the device via ApplyDevice, whose signature
                // matches PropertySetDelegate's bool timedApply.
                entry.PropertySet = new PropertySetDelegate(this.ApplyDevice);
                entries.Add(entry);
            }

            // The read-only wrapper keeps the UI from adding or removing ports. The new instance
            // is published through OnPropertyChanged because assigning the field raises nothing by
            // itself.
            this.analogOuts = new ReadOnlyObservableCollection<AnalogOutEntryViewModel>(entries);
            this.OnPropertyChanged("AnalogOuts");
        }
        
        /// <summary>
        /// Fills the digital out collection if an digital-out port is valid
        /// </summary>
        private void FillDigitalOuts()
        {
            // Same rules as FillAnalogOuts: no device, a null list or an empty list publish null
            // for DigitalOuts.
            if (this.Device == null || this.Device.DigitalOuts == null || this.Device.DigitalOuts.Count == 0)
            {
                this.digitalOuts = null;
                this.OnPropertyChanged("DigitalOuts");
                return;
            }

            ObservableCollection<DigitalOutEntryViewModel> entries = new ObservableCollection<DigitalOutEntryViewModel>();
            foreach (DigitalOutEntry portEntry in this.Device.DigitalOuts)
            {
                DigitalOutEntryViewModel entry = new DigitalOutEntryViewModel(portEntry);
                // Enable, mode and delay edits on these wrappers call back into ApplyDevice.
                entry.PropertySet = new PropertySetDelegate(this.ApplyDevice);
                entries.Add(entry);
            }

            this.digitalOuts = new ReadOnlyObservableCollection<DigitalOutEntryViewModel>(entries);
            this.OnPropertyChanged("DigitalOuts");
        }
        
        /// <summary>
        /// Fills the digital in collection if an digital-in port is valid
        /// </summary>
        private void FillDigitalIns()
        {
            // No device, a null list or an empty list publish null for DigitalIns.
            if (this.Device == null || this.Device.DigitalIns == null || this.Device.DigitalIns.Count == 0)
            {
                this.digitalIns = null;
                this.OnPropertyChanged("DigitalIns");
                return;
            }

            ObservableCollection<DigitalInEntryViewModel> entries = new ObservableCollection<DigitalInEntryViewModel>();
            foreach (DigitalInEntry portEntry in this.Device.DigitalIns)
            {
                DigitalInEntryViewModel entry = new DigitalInEntryViewModel(portEntry);
                entry.PropertySet = new PropertySetDelegate(this.ApplyDevice);
                entries.Add(entry);
            }

            this.digitalIns = new ReadOnlyObservableCollection<DigitalInEntryViewModel>(entries);
            this.OnPropertyChanged("DigitalIns");
        }
        
        /// <summary>
        /// Fills the analog in collection if an analog in port is valid
        /// </summary>
        private void FillAnalogIns()
        {
            // No device, a null list or an empty list publish null for AnalogIns.
            if (this.Device == null || this.Device.AnalogIns == null || this.Device.AnalogIns.Count == 0)
            {
                this.analogIns = null;
                this.OnPropertyChanged("AnalogIns");
                return;
            }

            ObservableCollection<AnalogInEntryViewModel> entries = new ObservableCollection<AnalogInEntryViewModel>();
            foreach (AnalogInEntry portEntry in this.Device.AnalogIns)
            {
                AnalogInEntryViewModel entry = new AnalogInEntryViewModel(portEntry);
                entry.PropertySet = new PropertySetDelegate(this.ApplyDevice);
                entries.Add(entry);
            }

            this.analogIns = new ReadOnlyObservableCollection<AnalogInEntryViewModel>(entries);
            this.OnPropertyChanged("AnalogIns");
        }
        #endregion
        
        /// <summary>
        /// Callback that each port wrapper invokes after writing a user change into its port entry.
        /// Every setter in this file passes true for timedApply, and the card view model supplies
        /// ApplyDevice as the target.
        /// </summary>
        internal delegate void PropertySetDelegate(bool timedApply);
    }

    /// <summary>
    /// Represents a switch for in an UI
    /// </summary>
    public class DigitalOutEntryViewModel : ViewModelBase
    {
        #region Private Members
        /// <summary>
        /// The port representing the digital entry
        /// </summary>
        private DigitalOutEntry portEntry;

        /// <summary>
        /// The property set delegate.
        /// </summary>
        private IOCardViewModel.PropertySetDelegate propertySet;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="DigitalOutEntryViewModel"/> class.
        /// </summary>
        /// <param name="portEntry">The digital port entry.</param>
        public DigitalOutEntryViewModel(DigitalOutEntry portEntry)
        {
            // The wrapper keeps this port entry for its lifetime and subscribes to its changes; a
            // null entry fails here with NullReferenceException.
            this.portEntry = portEntry;
            this.portEntry.PropertyChanged += new PropertyChangedEventHandler(this.PortEntry_PropertyChanged);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets a value indicating whether this instance is enabled.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsEnabled
        {
            get
            {
                return this.portEntry.IsEnabled;
            }

            set
            {
                // Thanks to the change check, assigning the current value neither touches the
                // entry nor applies the device. No notification is raised here, so the view sees
                // the change only if the port entry raises it and PortEntry_PropertyChanged
                // forwards it.
                if (this.portEntry.IsEnabled != value)
                {
                    this.portEntry.IsEnabled = value;
                    
                    if (this.propertySet != null)
                    {
                        // Called after the port entry already holds the new value, so ApplyDevice
                        // sees it. With no callback assigned, the value stays only in the port
                        // entry.
                        this.propertySet(true);
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is enabled; otherwise, <c>false</c>.
        /// </value>
        public bool ActualIsEnabled
        {
            get
            {
                // Read from the entry's separate ActualIsEnabled, which the IsEnabled setter never
                // writes, so the requested and actual states can differ.
                return this.portEntry.ActualIsEnabled;
            }
        }

        /// <summary>
        /// Gets or sets the selected port mode.
        /// </summary>
        /// <value>
        /// The selected port mode.
        /// </value>
        public IOCard.PortMode SelectedPortMode
        {
            get
            {
                return this.portEntry.SelectedPortMode;
            }

            set
            {
                // Same pattern as IsEnabled: only a real change is written, and it is then applied
                // with timedApply true.
                if (this.portEntry.SelectedPortMode != value)
                {
                    this.portEntry.SelectedPortMode = value;

                    if (this.propertySet != null)
                    {
                        this.propertySet(true);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the selected port mode.
        /// </summary>
        /// <value>
        /// The selected port mode.
        /// </value>
        public IOCard.PortMode ActualSelectedPortMode
        {
            get
            {
                return this.portEntry.ActualSelectedPortMode;
            }
        }

        /// <summary>
        /// Gets or sets the delay.
        /// </summary>
        /// <value>
        /// The delay.
        /// </value>
        public double Delay
        {
            get
            {
                return this.portEntry.Delay;
            }

            set
            {
                // Compared with exact double inequality, so any difference at all writes the entry
                // and triggers ApplyDevice. For example, setting 10.0 and then 10.000001 applies
                // the second value too.
                if (this.portEntry.Delay != value)
                {
                    this.portEntry.Delay = value;
                    if (this.propertySet != null)
                    {
                        this.propertySet(true);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the delay.
        /// </summary>
        /// <value>
        /// The delay.
        /// </value>
        public double ActualDelay
        {
            get
            {
                return this.portEntry.ActualDelay;
            }
        }

        /// <summary>
        /// Gets the port's label
        /// </summary>
        public string Label
        {
            get
            {
                return this.portEntry.Label;
            }
        }

        /// <summary>
        /// Gets or sets the property set.
        /// </summary>
        /// <value>The property set.</value>
        internal IOCardViewModel.PropertySetDelegate PropertySet
        {
            // Assigned by IOCardViewModel when it builds the wrapper. Until then the setters still
            // change the port entry but apply nothing.
            get { return this.propertySet; }
            set { this.propertySet = value; }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Called for any property change on the port entry
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void PortEntry_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Re-raised under the entry's property name unchanged, so only names that match a
            // property here update bindings. For example, the entry raising ActualDelay refreshes
            // ActualDelay.
            this.OnPropertyChanged(e.PropertyName);
        }
        #endregion
    }

    /// <summary>
    /// Represents an input switch in an UI
    /// </summary>
    public class DigitalInEntryViewModel : ViewModelBase
    {
        #region Private Members
        /// <summary>
        /// The port representing the digital entry
        /// </summary>
        private DigitalInEntry portEntry;

        /// <summary>
        /// The property set delegate.
        /// </summary>
        private IOCardViewModel.PropertySetDelegate propertySet;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="DigitalInEntryViewModel"/> class.
        /// </summary>
        /// <param name="portEntry">The digital port entry.</param>
        public DigitalInEntryViewModel(DigitalInEntry portEntry)
        {
            // Same ownership and subscription as the digital-out wrapper; the input side exposes
            // only read-only values.
            this.portEntry = portEntry;
            this.portEntry.PropertyChanged += new PropertyChangedEventHandler(this.PortEntry_PropertyChanged);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets a value indicating whether this instance is enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is enabled; otherwise, <c>false</c>.
        /// </value>
        public bool ActualIsEnabled
        {
            get
            {
                return this.portEntry.ActualIsEnabled;
            }
        }

        /// <summary>
        /// Gets the port's label
        /// </summary>
        public string Label
        {
            get
            {
                return this.portEntry.Label;
            }
        }

        /// <summary>
        /// Gets or sets the property set.
        /// </summary>
        /// <value>The property set.</value>
        internal IOCardViewModel.PropertySetDelegate PropertySet
        {
            get { return this.propertySet; }
            set { this.propertySet = value; }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Called for any property change on the port entry
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void PortEntry_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Forwards the entry's property name, so ActualIsEnabled and Label bindings refresh
            // when the entry reports them.
            this.OnPropertyChanged(e.PropertyName);
        }
        #endregion
    }

    /// <summary>
    /// Represents a slider in an UI
    /// </summary>
    public class AnalogOutEntryViewModel : ViewModelBase
    {
        #region Private Members
        /// <summary>
        /// The port representing the analog entry
        /// </summary>
        private AnalogOutEntry portEntry;

        /// <summary>
        /// The property set delegate.
        /// </summary>
        private IOCardViewModel.PropertySetDelegate propertySet;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="AnalogOutEntryViewModel"/> class.
        /// </summary>
        /// <param name="portEntry">The analog port entry.</param>
        public AnalogOutEntryViewModel(AnalogOutEntry portEntry)
        {
            // Same subscription pattern as the digital wrappers; a null entry throws here.
            this.portEntry = portEntry;
            this.portEntry.PropertyChanged += new PropertyChangedEventHandler(this.PortEntry_PropertyChanged);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public double Value
        {
            get
            {
                return this.portEntry.Value;
            }

            set
            {
                // Unlike the digital-out setters, there is no equality check. Every assignment,
                // even of the current value, writes the entry and calls ApplyDevice, so a slider
                // emitting many values applies each one.
                this.portEntry.Value = value;
                if (this.propertySet != null)
                {
                    this.propertySet(true);
                }
            }
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>The value.</value>
        public double ActualValue
        {
            get
            {
                // Read from the entry's ActualValue, which this class never writes, so it can be
                // shown next to the requested Value.
                return this.portEntry.ActualValue;
            }
        }

        /// <summary>
        /// Gets the minimum.
        /// </summary>
        /// <value>The minimum.</value>
        public double Minimum
        {
            get
            {
                // Minimum and Maximum are passed through as the entry reports them; the Value
                // setter here does not clamp against them.
                return this.portEntry.Minimum;
            }
        }

        /// <summary>
        /// Gets the maximum.
        /// </summary>
        /// <value>The maximum.</value>
        public double Maximum
        {
            get
            {
                return this.portEntry.Maximum;
            }
        }

        /// <summary>
        /// Gets the port's label
        /// </summary>
        public string Label
        {
            get
            {
                return this.portEntry.Label;
            }
        }

        /// <summary>
        /// Gets or sets the property set.
        /// </summary>
        /// <value>The property set.</value>
        internal IOCardViewModel.PropertySetDelegate PropertySet
        {
            get { return this.propertySet; }
            set { this.propertySet = value; }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Called for any property change on the port entry
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void PortEntry_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Forwards the entry's change names, so a bound Value or ActualValue updates only when
            // the entry raises that exact name.
            this.OnPropertyChanged(e.PropertyName);
        }
        #endregion
    }

    /// <summary>
    /// Represents an analog input in an UI
    /// </summary>
    public class AnalogInEntryViewModel : BindableObject
    {
        #region Private Members
        /// <summary>
        /// The port representing the analog entry
        /// </summary>
        private AnalogInEntry portEntry;

        /// <summary>
        /// The property set delegate.
        /// </summary>
        private IOCardViewModel.PropertySetDelegate propertySet;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="AnalogInEntryViewModel"/> class.
        /// </summary>
        /// <param name="portEntry">The analog port entry.</param>
        public AnalogInEntryViewModel(AnalogInEntry portEntry)
        {
            // Derives from BindableObject rather than ViewModelBase, but wraps its entry the same
            // way and subscribes to its changes for the wrapper's lifetime.
            this.portEntry = portEntry;
            this.portEntry.PropertyChanged += new PropertyChangedEventHandler(this.PortEntry_PropertyChanged);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>The value.</value>
        public double ActualValue
        {
            get
            {
                // Only read-only values are exposed; the shown reading changes when the entry
                // raises ActualValue.
                return this.portEntry.ActualValue;
            }
        }

        /// <summary>
        /// Gets the minimum.
        /// </summary>
        /// <value>The minimum.</value>
        public double Minimum
        {
            get
            {
                return this.portEntry.Minimum;
            }
        }

        /// <summary>
        /// Gets the maximum.
        /// </summary>
        /// <value>The maximum.</value>
        public double Maximum
        {
            get
            {
                return this.portEntry.Maximum;
            }
        }

        /// <summary>
        /// Gets the port's label
        /// </summary>
        public string Label
        {
            get
            {
                return this.portEntry.Label;
            }
        }

        /// <summary>
        /// Gets or sets the property set.
        /// </summary>
        /// <value>The property set.</value>
        internal IOCardViewModel.PropertySetDelegate PropertySet
        {
            get { return this.propertySet; }
            set { this.propertySet = value; }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Called for any property change on the port entry
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void PortEntry_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Re-raises the same name through BindableObject's OnPropertyChanged, so the entry's
            // names must match the properties above to refresh their bindings.
            this.OnPropertyChanged(e.PropertyName);
        }
        #endregion
    }
}

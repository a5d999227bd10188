/*
 * View models that show motorized microscope components as buttons on a light path display. Each
 * one wraps a device object and forwards user edits to it. Every class sets up its button in
 * InitializeLightPathButtonInformation: how the button behaves, which control its drop-down shows,
 * its icon and a popup headline. Setters write to the device only when the value differs and then
 * call ApplyDevice, and device PropertyChanged events become view model notifications. The
 * microscope manager view model turns flag sets from the device configuration into selectable
 * lists, keeps each selection in step with the device, and binds a laser safety indicator on its
 * icon.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources.Icons;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Application;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    #region DeviceViewModels


    /// <summary>
    /// Represents a view model for the intermediate tube contrast changer (MTBIntermediateTubeContrastChanger)
    /// </summary>
    [DeviceViewModel("MTBIntermediateTubeContrastChanger")]
    public class IntermediateTubeContrastChangerViewModel : ChangerViewModel
    {
        /// <summary>
        /// Gets the name of the view model.
        /// </summary>
        /// <value>
        /// The name of the view model.
        /// </value>
        public override string Header
        {
            // Picks the caption from the current changer selection. A ContrastConfiguration
            // supplies its own Name, any other item supplies its Name, and no selection gives an
            // empty string, so bound text never receives null.
            get
            {
                if (this.SelectedChangerItem != null)
                {
                    // The as cast yields null for items that are not contrast configurations,
                    // which sends them to the plain Name fallback below.
                    ContrastConfiguration contrastConfiguration = this.SelectedChangerItem as ContrastConfiguration;
                    if (contrastConfiguration != null)
                        return contrastConfiguration.Name;
                    return this.SelectedChangerItem.Name;
                }
                return String.Empty;
            }
        }


        #region Light Path Button

        /// <summary>
        /// Initializes the light path button information structure.
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            // The base initializer is not called, so every button setting for this changer is
            // assigned here rather than inherited.
            this.LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.DropDownContent;

            // ControlSource names the drop-down control as an assembly name and a full type name
            // joined by a semicolon; changing either part points the button at a different
            // control.
            this.LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.ChangerControl";

            // The icon source uses the same assembly;type form as ControlSource; this changer
            // shows the dual camera adapter icon.
            this.LightPathButtonInformation.AddIconSource(@"Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightDualCameraAdapter");

            this.LightPathButtonInformation.PopupHeadline = "Tube Contrast Changer";
        }
        #endregion // Light Path Button
    }


    /// <summary>
    /// Represents a view model for the intermediate tube (MTBIntermediateTube)
    /// </summary>
    [DeviceViewModel("MTBIntermediateTube")]
    public class IntermediateTubeViewModel : ChangerViewModel
    {
        /// <summary>
        /// Gets the name of the view model.
        /// </summary>
        /// <value>
        /// The name of the view model.
        /// </value>
        public override string Header
        {
            // Same caption rule as the contrast changer: the contrast configuration name first,
            // the item name otherwise, and an empty string when nothing is selected.
            get
            {
                if (this.SelectedChangerItem != null)
                {
                    ContrastConfiguration contrastConfiguration = this.SelectedChangerItem as ContrastConfiguration;
                    if (contrastConfiguration != null)
                        return contrastConfiguration.Name;
                    return this.SelectedChangerItem.Name;
                }
                return String.Empty;
            }
        }


        #region Light Path Button

        /// <summary>
        /// Initializes the light path button information structure.
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            // Base setup runs first, so the headline assigned next is the last write and replaces
            // whatever the base stored.
            base.InitializeLightPathButtonInformation();

            this.LightPathButtonInformation.PopupHeadline = "Photo Tube";
        }
        #endregion // Light Path Button
    }



    /// <summary>
    /// Represents a view model for the LampChanger device
    /// </summary>
    public class LampChangerViewModel : ChangerViewModel
    {
        #region Light Path Button

        /// <summary>
        /// Initializes the light path button information structure.
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            // Same order: base settings first, then the headline. The reflected and transmitted
            // light lamp changers below inherit this and add nothing of their own.
            base.InitializeLightPathButtonInformation();

            this.LightPathButtonInformation.PopupHeadline = "LampChanger";
        }
        #endregion // Light Path Button
    }

    /// <summary>
    /// Represents a view model for the reflected light LampChanger device (MTBRLLampChanger)
    /// </summary>
    [DeviceViewModel("MTBRLLampChanger")]
    public class RLLampChangerViewModel : LampChangerViewModel
    {
    }


    /// <summary>
    /// Represents a view model for the transmitted light LampChanger device (MTBTLLampChanger)
    /// </summary>
    [DeviceViewModel("MTBTLLampChanger")]
    public class TLLampChangerViewModel : LampChangerViewModel
    {
    }


    #endregion // DeviceViewModels


    #region LightPathDeviceViewModels


    /// <summary>
    /// Represents a view model for the LaserModuleFilterChanger device
    /// </summary>
    [DeviceViewModel("MTBLaserModuleFilterChanger")]
    public class LaserModuleFilterChangerViewModel : ChangerViewModel
    {
        /// <summary>
        /// Gets the tool tip.
        /// </summary>
        /// <value>
        /// The tool tip.
        /// </value>
        public override string ToolTip
        {
            get
            {
                // Looked up on every read, so the text follows the localizer's current strings;
                // the second argument is the English text passed alongside the key.
                return Localizer.Instance.GetString("LaserModuleFilterChangerControl_LightPath_ToolTip", "Beam Splitter");
            }
        }


        #region LightPathButton

        /// <summary>
        /// Initializes the light path button information structure.
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            // Drop-down content like the other changers, but IsFloatable is set to false here, the
            // only button in this group that does so; the base initializer is not called.
            this.LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.DropDownContent;
            this.LightPathButtonInformation.IsFloatable = false;

            this.LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.ChangerControl";

            this.LightPathButtonInformation.AddIconSource(@"Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightFilterNS");
        }


        /// <summary>
        /// Gets the popup headline.
        /// </summary>
        /// <returns>The string for the popup headline</returns>
        protected override string GetPopupHeadline()
        {
            // Without a device the popup gets an empty headline; otherwise a localized headline is
            // looked up each time it is requested.
            if (this.Device == null)
                return String.Empty;
            return Localizer.Instance.GetString("LaserModuleFilterChangerControl_Popup_Headline", "Laser Module Beam Splitter");
        }
        #endregion // LightPathButton
    }


    /// <summary>
    /// Represents a view model for the LaserModuleShutter device
    /// </summary>
    [DeviceViewModel("MTBLaserModuleShutter")]
    public class LaserModuleShutterViewModel : LightShutterViewModel
    {
        /// <summary>
        /// Gets the tool tip.
        /// </summary>
        /// <value>
        /// The tool tip.
        /// </value>
        public override string ToolTip
        {
            get
            {
                return Localizer.Instance.GetString("LaserModuleShutterControl_LightPath_ToolTip", "Shutter");
            }
        }


        #region LightPathButton

        /// <summary>
        /// Initializes the light path button information structure.
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            // Keeps the shutter button setup from LightShutterViewModel and only replaces the
            // headline. The headline is localized once, at initialization, unlike the tool tip
            // above, which is looked up on each read.
            base.InitializeLightPathButtonInformation();

            this.LightPathButtonInformation.PopupHeadline = Localizer.Instance.GetString("LaserModuleShutterControl_Popup_Headline", "Laser Module Shutter");
        }
        #endregion // LightPathButton
    }

    /// <summary>
    /// Represents a view model for the LED device
    /// </summary>
    public class LEDViewModel : LightPathDeviceViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:LEDViewModel"/> class.
        /// </summary>
        public LEDViewModel()
        {
        }

        
        /// <summary>
        /// Gets or sets the device.
        /// </summary>
        /// <value>
        /// The device.
        /// </value>
        public new FluorescenceLED Device
        {
            get
            {
                // The cast throws InvalidCastException if the base holds a device of another type;
                // a null device passes through as null.
                return (FluorescenceLED)base.Device;
            }
            set
            {
                base.Device = value;
            }
        }


        /// <summary>
        /// Gets the configuration.
        /// </summary>
        /// <value>
        /// The configuration.
        /// </value>
        public LEDConfiguration Configuration
        {
            get
            {
                // Requires a device: with Device null, this access throws NullReferenceException,
                // so bindings must not read it before a device is assigned.
                return this.Device.Configuration;
            }
        }
        

        /// <summary>
        /// Gets or sets a value indicating whether this instance is enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsEnabled
        {
            get
            {
                return this.Device.IsEnabled;
            }
            set
            {
                // Writing only on a real change keeps repeated bindings of the same value from
                // calling ApplyDevice again. This toggle passes false to ApplyDevice, while
                // Intensity passes true.
                if (this.Device.IsEnabled != value)
                {
                    this.Device.IsEnabled = value;
                    this.ApplyDevice(false);
                }
            }
        }

        
        /// <summary>
        /// Gets a value indicating whether this instance is enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is enabled; otherwise, <c>false</c>.
        /// </value>
        public bool ActualIsEnabled
        {
            get
            {
                // Read-only counterpart to IsEnabled, taken straight from the device; the view
                // model never writes it.
                return this.Device.ActualIsEnabled;
            }
        }


        /// <summary>
        /// Gets or sets the intensity.
        /// </summary>
        /// <value>
        /// The intensity.
        /// </value>
        public double Intensity
        {
            get
            {
                return this.Device.Intensity;
            }
            set
            {
                // Exact double comparison: any difference, however small, writes the device and
                // calls ApplyDevice(true); an identical value does nothing.
                if (this.Device.Intensity != value)
                {
                    this.Device.Intensity = value;
                    this.ApplyDevice(true);
                }
            }
        }

        
        /// <summary>
        /// Gets the actual intensity.
        /// </summary>
        /// <value>
        /// The actual intensity.
        /// </value>
        public double ActualIntensity
        {
            get
            {
                return this.Device.ActualIntensity;
            }
        }


        #region Light Path Button

        /// <summary>
        /// Initializes the light path button information structure.
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            // Sets up an LED drop-down that shows LEDControl; the base initializer is not called,
            // so all settings come from here.
            this.LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.DropDownContent;

            this.LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.LEDControl";

            this.LightPathButtonInformation.AddIconSource(@"Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightLED");


            this.LightPathButtonInformation.PopupHeadline = "LED";
        }


        private void LightPathButtonInformation_IconCreated(object sender, EventArgs e)
        {
        }
        #endregion // Light Path Button
    }


    /// <summary>
    /// Represents a view model for the ZOOM device
    /// </summary>
    [DeviceViewModel("MTBZoom")]
    public class ZoomViewModel : LightPathDeviceViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:ZoomViewModel"/> class.
        /// </summary>
        public ZoomViewModel()
        {
        }

        
        /// <summary>
        /// Gets or sets the device.
        /// </summary>
        /// <value>
        /// The device.
        /// </value>
        public new Servo Device
        {
            get
            {
                // Same cast rule as for the LED device: a device of another type throws, and null
                // stays null.
                return (Servo)base.Device;
            }
            set
            {
                base.Device = value;
            }
        }


        /// <summary>
        /// Gets the configuration.
        /// </summary>
        /// <value>
        /// The configuration.
        /// </value>
        public ServoConfiguration Configuration
        {
            get
            {
                // Requires Device; reading it with no device throws NullReferenceException.
                return this.Device.Configuration;
            }
        }

        
        /// <summary>
        /// Gets the name of the view model.
        /// </summary>
        /// <value>The name of the view model.</value>
        public override string Header
        {
            get
            {
                // Rounding to two places and then formatting with "0.0" leaves one decimal. For
                // example, ActualPosition 2.456 rounds to 2.46 and prints as "2.5 x". ToString
                // uses the current culture, so the decimal separator may be a comma.
                return Math.Round(this.ActualPosition, 2).ToString("0.0") + " x";
            }
        }



        /// <summary>
        /// Gets or sets the position.
        /// </summary>
        /// <value>
        /// The position.
        /// </value>
        public double Position
        {
            get
            {
                return this.Device.Position;
            }
            set
            {
                // Same change-only write as the LED intensity: an exact double comparison, then
                // Position goes to the device and ApplyDevice(true) runs.
                if (this.Device.Position != value)
                {
                    this.Device.Position = value;
                    this.ApplyDevice(true);
                }
            }
        }

        
        /// <summary>
        /// Gets the actual position.
        /// </summary>
        /// <value>
        /// The actual position.
        /// </value>
        public double ActualPosition
        {
            get
            {
                // Header is computed from this value, so a change here must also refresh Header;
                // Device_PropertyChanged below raises that notification.
                return this.Device.ActualPosition;
            }
        }

        
        /// <summary>
        /// Gets the position small change.
        /// </summary>
        /// <value>
        /// The position small change.
        /// </value>
        public double PositionSmallChange
        {
            get
            {
                // Fixed step of 0.1, which matches the single decimal shown by
                // PositionStringFormat and by Header.
                return 0.1;
            }
        }


        /// <summary>
        /// Gets the position string format.
        /// </summary>
        /// <value>
        /// The position string format.
        /// </value>
        public string PositionStringFormat
        {
            get
            {
                // Composite format that shows the value with one decimal; for example, 1.27 is
                // shown as "1.3".
                return "{0:F1}";
            }
        }


        /// <summary>
        /// Gets a value indicating whether this instance is changeable.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is changeable; otherwise, <c>false</c>.
        /// </value>
        public bool IsPositionChangeable
        {
            get
            {
                // True only when the configuration reports the Motorized mode; any other
                // motorization mode gives false.
                return this.Device.Configuration.Motorization == DeviceConfiguration.MotorizationMode.Motorized;
            }
        }


        #region Event Handling

        /// <summary>
        /// Handles the PropertyChanged event of the device.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs" /> instance containing the event data.</param>
        protected override void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Base handling runs first. The notifications added here cover properties that this
            // class computes from device values.
            base.Device_PropertyChanged(sender, e);

            // String.Format builds "ActualPosition", so only that device property refreshes the
            // Header caption in this branch.
            if (e.PropertyName.Equals(String.Format("Actual{0}", "Position"), StringComparison.Ordinal))
            {
                this.OnPropertyChanged("Header");
            }
            else if (e.PropertyName.Equals("Configuration", StringComparison.Ordinal))
            {
                // A new configuration may change the motorization mode, so IsPositionChangeable is
                // raised together with the caption and the step and format values.
                this.OnPropertyChanged("Header");

                this.OnPropertyChanged("PositionSmallChange");
                this.OnPropertyChanged("PositionStringFormat");
                this.OnPropertyChanged("IsPositionChangeable");
            }
        }
        #endregion // Event Handling


        #region Light Path Button

        /// <summary>
        /// Initializes the light path button information structure.
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            // Zoom drop-down showing ServoStopControl with the magnification lens icon; the base
            // initializer is not called.
            this.LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.DropDownContent;

            this.LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.ServoStopControl";

            this.LightPathButtonInformation.AddIconSource(@"Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightMagnificationLens");


            this.LightPathButtonInformation.PopupHeadline = "Zoom";
        }
        #endregion // Light Path Button
    }


    /// <summary>
    /// Represents a view model for the LightZoom device
    /// </summary>
    [DeviceViewModel("MTBLightZoom")]
    public class LightZoomViewModel : ZoomViewModel
    {
        #region Light Path Button

        /// <summary>
        /// Initializes the light path button information structure.
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            // All settings are repeated here instead of calling the zoom initializer, and only the
            // headline differs. A change to the zoom button setup therefore has to be made in both
            // places.
            this.LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.DropDownContent;

            this.LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.ServoStopControl";

            this.LightPathButtonInformation.AddIconSource(@"Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightMagnificationLens");


            this.LightPathButtonInformation.PopupHeadline = "Light Zoom";
        }
        #endregion // Light Path Button
    }


    /// <summary>
    /// Represents a view model for the MicroscopeManager device
    /// </summary>
    [DeviceViewModel("MTBMicroscopeManager")]
    public class MicroscopeManagerViewModel : LightPathDeviceViewModel
    {
        #region Constructor

        /// <summary>
        /// Creates an instance of MicroscopeManagerViewModel
        /// </summary>
        public MicroscopeManagerViewModel()
        {
        }
        #endregion //Constructor


        #region Properties

        #region Device Properties

        /// <summary>
        /// Gets or sets the device.
        /// </summary>
        /// <value>
        /// The device.
        /// </value>
        public new MicroscopeManager Device
        {
            get
            {
                // Same cast rule: a device of another type throws InvalidCastException, and a null
                // device is returned as null.
                return (MicroscopeManager)base.Device;
            }
            set
            {
                base.Device = value;
            }
        }


        /// <summary>
        /// Gets the configuration.
        /// </summary>
        /// <value>
        /// The configuration.
        /// </value>
        public MicroscopeManagerConfiguration Configuration
        {
            get
            {
                // Requires Device; with no device this throws NullReferenceException.
                return this.Device.Configuration;
            }
        }
        #endregion // Device Properties


        #region ContrastManagerContrastMethods

        public bool IsContrastModeAvailable
        {
            get
            {
                // True once the configuration offers at least one contrast manager mode;
                // UpdateLists raises this after rebuilding the list.
                return contrastModeList.Count > 0;
            }
        }

        public bool IsContrastManagerContrastMethodAvailable
        {
            get
            {
                // True once at least one contrast method was listed from the configuration;
                // UpdateLists raises the change after every rebuild.
                return contrastMethodList.Count > 0;
            }
        }

        /// <summary>
        /// UpdateList fills this field and the availability property counts it. The ContrastMethods
        /// setter replaces it, and later rebuilds then work on the new collection.
        /// </summary>
        private ObservableCollection<ContrastManagerContrastMethodHelper> contrastMethodList = new ObservableCollection<ContrastManagerContrastMethodHelper>();
        public ObservableCollection<ContrastManagerContrastMethodHelper> ContrastMethods
        {
            get
            {
                return this.contrastMethodList;
            }
            set
            {
                contrastMethodList = value;
                this.OnPropertyChanged("ContrastMethods");
            }
        }

        private ContrastManagerContrastMethodHelper selectedContrastMethod;
        public ContrastManagerContrastMethodHelper SelectedContrastMethod
        {
            get
            {
                return this.selectedContrastMethod;
            }
            set
            {
                // Helpers are compared by reference, so a rebuilt list yields new instances and
                // this branch runs even when the device value is unchanged.
                if (this.selectedContrastMethod != value)
                {
                    // A null selection only clears the selection; the device keeps its current
                    // method.
                    if (value != null)
                    {
                        // When the selection came from FindContrastMethod, the device already
                        // holds this value, so the write and ApplyDevice are skipped. This stops
                        // device change events from echoing back as new device writes.
                        if (this.Device.ContrastManagerContrastMethod != value.Value)
                        {
                            this.Device.ContrastManagerContrastMethod = value.Value;
                            this.ApplyDevice(false);
                        }
                    }
                    // The field and notification are updated after the device write, so listeners
                    // see the selection only once the device holds the new method.
                    selectedContrastMethod = value;
                    this.OnPropertyChanged("SelectedContrastMethod");
                }
            }
        }

        /// <summary>
        /// Pairs a display name with one contrast method flag, so a list control can show the text
        /// and hand the flag back as the selected value.
        /// </summary>
        public class ContrastManagerContrastMethodHelper
        {
            private string name;
            private ContrastManagerContrastMethods value;

            /// <summary>
            /// Initializes a new instance of the <see cref="T:ContrastManagerContrastMethodHelper"/> class.
            /// </summary>
            /// <param name="name">The name.</param>
            /// <param name="value">The value.</param>
            public ContrastManagerContrastMethodHelper(string name, ContrastManagerContrastMethods value)
            {
                this.name = name;
                this.value = value;
            }

            /// <summary>
            /// Gets the name.
            /// </summary>
            /// <value>
            /// The name.
            /// </value>
            public string Name
            {
                get { return name; }
            }

            /// <summary>
            /// Gets the value.
            /// </summary>
            /// <value>
            /// The value.
            /// </value>
            public ContrastManagerContrastMethods Value
            {
                get { return value; }
            }
        }

        /// <summary>
        /// Rebuilds the method list from a flag set. Each known flag whose bits overlap value adds
        /// one entry, and the display order is the order of these checks. A value of zero leaves
        /// the list empty, which makes IsContrastManagerContrastMethodAvailable false.
        /// </summary>
        private void UpdateList(ContrastManagerContrastMethods value)
        {
            // Clearing first means entries from an earlier configuration never linger next to the
            // new ones.
            contrastMethodList.Clear();

            if ((value & ContrastManagerContrastMethods.Unknown) != 0)
                contrastMethodList.Add(new ContrastManagerContrastMethodHelper("Unknown", ContrastManagerContrastMethods.Unknown));
            if ((value & ContrastManagerContrastMethods.TransmittedLightBrightfield) != 0)
                contrastMethodList.Add(new ContrastManagerContrastMethodHelper("Bright field contrast in transmitted light", ContrastManagerContrastMethods.TransmittedLightBrightfield));
            if ((value & ContrastManagerContrastMethods.TransmittedLightPhase) != 0)
                contrastMethodList.Add(new ContrastManagerContrastMethodHelper("Phase contrast in transmitted light", ContrastManagerContrastMethods.TransmittedLightPhase));
            if ((value & ContrastManagerContrastMethods.TransmittedLightDarkfield) != 0)
                contrastMethodList.Add(new ContrastManagerContrastMethodHelper("Dark field contrast in transmitted light", ContrastManagerContrastMethods.TransmittedLightDarkfield));
            if ((value & ContrastManagerContrastMethods.TransmittedLightDIC) != 0)
                contrastMethodList.Add(new ContrastManagerContrastMethodHelper("DIC in transmitted light", ContrastManagerContrastMethods.TransmittedLightDIC));
            if ((value & ContrastManagerContrastMethods.TransmittedLightFluorescence) != 0)
                contrastMethodList.Add(new ContrastManagerContrastMethodHelper("Fluorescence contrast in transmitted light", ContrastManagerContrastMethods.TransmittedLightFluorescence));
            if ((value & ContrastManagerContrastMethods.TransmittedLightPol) != 0)
                contrastMethodList.Add(new ContrastManagerContrastMethodHelper("Polarization contrast in transmitted light", ContrastManagerContrastMethods.TransmittedLightPol));
            if ((value & ContrastManagerContrastMethods.ReflectedLightBrightfield) != 0)
                contrastMethodList.Add(new ContrastManagerContrastMethodHelper("Bright field contrast in reflected light", ContrastManagerContrastMethods.ReflectedLightBrightfield));
            if ((value & ContrastManagerContrastMethods.ReflectedLightDarkfield) != 0)
                contrastMethodList.Add(new ContrastManagerContrastMethodHelper("Dark field contrast in reflected light", ContrastManagerContrastMethods.ReflectedLightDarkfield));
            if ((value & ContrastManagerContrastMethods.ReflectedLightDIC) != 0)
                contrastMethodList.Add(new ContrastManagerContrastMethodHelper("DIC in reflected light", ContrastManagerContrastMethods.ReflectedLightDIC));
            if ((value & ContrastManagerContrastMethods.ReflectedLightFluorescence) != 0)
                contrastMethodList.Add(new ContrastManagerContrastMethodHelper("Fluorescence contrast in reflected light", ContrastManagerContrastMethods.ReflectedLightFluorescence));
            if ((value & ContrastManagerContrastMethods.ReflectedLightPol) != 0)
                contrastMethodList.Add(new ContrastManagerContrastMethodHelper("Polarization contrast in reflected light", ContrastManagerContrastMethods.ReflectedLightPol));

            // Raised even though the collection reference stays the same, so bindings to
            // ContrastMethods re-read it.
            this.OnPropertyChanged("ContrastMethods");
        }

        /// <summary>
        /// Linear scan for the entry whose flag equals the device's current method. If several
        /// match, the last one wins. Null comes back when the device reports a method the list does
        /// not hold, for example after a configuration without that flag.
        /// </summary>
        private ContrastManagerContrastMethodHelper FindContrastMethod()
        {
            ContrastManagerContrastMethodHelper result = null;
            foreach (ContrastManagerContrastMethodHelper methodHelper in contrastMethodList)
            {
                if (methodHelper.Value == this.Device.ContrastManagerContrastMethod)
                {
                    result = methodHelper;
                }
            }
            return result;
        }
        #endregion


        #region ContrastManagerModes

        /// <summary>
        /// Same role as contrastMethodList, but for contrast manager modes; IsContrastModeAvailable
        /// counts it.
        /// </summary>
        private ObservableCollection<ContrastManagerModeHelper> contrastModeList = new ObservableCollection<ContrastManagerModeHelper>();
        public ObservableCollection<ContrastManagerModeHelper> ContrastModes
        {
            get
            {
                return this.contrastModeList;
            }
            set
            {
                contrastModeList = value;
                this.OnPropertyChanged("ContrastModes");
            }
        }

        private ContrastManagerModeHelper selectedContrastMode;
        public ContrastManagerModeHelper SelectedContrastMode
        {
            get
            {
                return this.selectedContrastMode;
            }
            set
            {
                // Same rules as SelectedContrastMethod: reference comparison, no device write for
                // null or for a value the device already has, and the field and notification are
                // updated afterwards.
                if (this.selectedContrastMode != value)
                {
                    if (value != null)
                    {
                        if (this.Device.ContrastManagerMode != value.Value)
                        {
                            this.Device.ContrastManagerMode = value.Value;
                            this.ApplyDevice(false);
                        }
                    }
                    selectedContrastMode = value;
                    this.OnPropertyChanged("SelectedContrastMode");
                }
            }
        }

        /// <summary>
        /// Display name and mode flag pair for the contrast mode list.
        /// </summary>
        public class ContrastManagerModeHelper
        {
            private string name;
            private ContrastManagerModes value;

            /// <summary>
            /// Initializes a new instance of the <see cref="T:ContrastManagerModeHelper"/> class.
            /// </summary>
            /// <param name="name">The name.</param>
            /// <param name="value">The value.</param>
            public ContrastManagerModeHelper(string name, ContrastManagerModes value)
            {
                this.name = name;
                this.value = value;
            }

            /// <summary>
            /// Gets the name.
            /// </summary>
            /// <value>
            /// The name.
            /// </value>
            public string Name
            {
                get { return name; }
            }

            /// <summary>
            /// Gets the value.
            /// </summary>
            /// <value>
            /// The value.
            /// </value>
            public ContrastManagerModes Value
            {
                get { return value; }
            }
        }

        /// <summary>
        /// Overload chosen by the ContrastManagerModes argument type. It builds at most four
        /// entries, in the order Unknown, Off, On Demand, Contrast Retaining, and raises
        /// ContrastModes afterwards.
        /// </summary>
        private void UpdateList(ContrastManagerModes value)
        {
            contrastModeList.Clear();
            if ((value & ContrastManagerModes.Unknown) != 0)
                contrastModeList.Add(new ContrastManagerModeHelper("Unknown", ContrastManagerModes.Unknown));
            if ((value & ContrastManagerModes.Off) != 0)
                contrastModeList.Add(new ContrastManagerModeHelper("Off", ContrastManagerModes.Off));
            if ((value & ContrastManagerModes.OnDemand) != 0)
                contrastModeList.Add(new ContrastManagerModeHelper("On Demand", ContrastManagerModes.OnDemand));
            if ((value & ContrastManagerModes.ContrastRetaining) != 0)
                contrastModeList.Add(new ContrastManagerModeHelper("Contrast Retaining", ContrastManagerModes.ContrastRetaining));

            this.OnPropertyChanged("ContrastModes");
        }

        /// <summary>
        /// Same lookup as FindContrastMethod, against ContrastManagerMode; the last matching entry
        /// wins, and null means no entry matches.
        /// </summary>
        private ContrastManagerModeHelper FindContrastMode()
        {
            ContrastManagerModeHelper result = null;
            foreach (ContrastManagerModeHelper modeHelper in contrastModeList)
            {
                if (modeHelper.Value == this.Device.ContrastManagerMode)
                {
                    result = modeHelper;
                }
            }
            return result;
        }
        #endregion


        #region LightManagerModes

        /// <summary>
        /// Needs both a non-empty list and IsLightManagerTemporary set. The IsLightManagerTemporary
        /// setter and the device change handler both raise this when that flag changes.
        /// </summary>
        public bool IsLightModeAvailable
        {
            get
            {
                return lightModeList.Count > 0 && this.Device.IsLightManagerTemporary == true;
            }
        }

        /// <summary>
        /// Light manager modes. Unlike the other lists, this one can hold an entry whose value
        /// combines two flags.
        /// </summary>
        private ObservableCollection<LightManagerModeHelper> lightModeList = new ObservableCollection<LightManagerModeHelper>();
        public ObservableCollection<LightManagerModeHelper> LightModes
        {
            get
            {
                return this.lightModeList;
            }
            set
            {
                lightModeList = value;
                this.OnPropertyChanged("LightModes");
            }
        }

        private LightManagerModeHelper selectedLightMode;
        public LightManagerModeHelper SelectedLightMode
        {
            get
            {
                return this.selectedLightMode;
            }
            set
            {
                // Same rules as the other selection setters. For the combined entry, the device
                // receives ReflectedLight and TransmittedLight together in one assignment.
                if (this.selectedLightMode != value)
                {
                    if (value != null)
                    {
                        if (this.Device.LightManagerMode != value.Value)
                        {
                            this.Device.LightManagerMode = value.Value;
                            this.ApplyDevice(false);
                        }
                    }
                    selectedLightMode = value;
                    this.OnPropertyChanged("SelectedLightMode");
                }
            }
        }

        /// <summary>
        /// Name and LightManagerModes pair; Value may hold more than one flag.
        /// </summary>
        public class LightManagerModeHelper
        {
            private string name;
            private LightManagerModes value;

            /// <summary>
            /// Initializes a new instance of the <see cref="T:LightManagerModeHelper"/> class.
            /// </summary>
            /// <param name="name">The name.</param>
            /// <param name="value">The value.</param>
            public LightManagerModeHelper(string name, LightManagerModes value)
            {
                this.name = name;
                this.value = value;
            }

            /// <summary>
            /// Gets the name.
            /// </summary>
            /// <value>
            /// The name.
            /// </value>
            public string Name
            {
                get { return name; }
            }

            /// <summary>
            /// Gets the value.
            /// </summary>
            /// <value>
            /// The value.
            /// </value>
            public LightManagerModes Value
            {
                get { return value; }
            }
        }

        /// <summary>
        /// Builds one entry per offered flag, plus a synthetic Combined Light entry. For example,
        /// value = Off | ReflectedLight | TransmittedLight gives the list Off, Reflected Light,
        /// Transmitted Light, Combined Light.
        /// </summary>
        private void UpdateList(LightManagerModes value)
        {
            lightModeList.Clear();
            if ((value & LightManagerModes.Off) != 0)
                lightModeList.Add(new LightManagerModeHelper("Off", LightManagerModes.Off));
            if ((value & LightManagerModes.Objective) != 0)
                lightModeList.Add(new LightManagerModeHelper("Objective", LightManagerModes.Objective));
            if ((value & LightManagerModes.SmartContrast) != 0)
                lightModeList.Add(new LightManagerModeHelper("Smart Contrast", LightManagerModes.SmartContrast));
            if ((value & LightManagerModes.EpiDIC) != 0)
                lightModeList.Add(new LightManagerModeHelper("Epi Mode", LightManagerModes.EpiDIC));
            if ((value & LightManagerModes.ObjectiveColorTemperature) != 0)
                lightModeList.Add(new LightManagerModeHelper("Objective (Color Temperature)", LightManagerModes.ObjectiveColorTemperature));
            if ((value & LightManagerModes.ReflectedLight) != 0)
                lightModeList.Add(new LightManagerModeHelper("Reflected Light", LightManagerModes.ReflectedLight));
            if ((value & LightManagerModes.TransmittedLight) != 0)
                lightModeList.Add(new LightManagerModeHelper("Transmitted Light", LightManagerModes.TransmittedLight));
            // Combined Light appears only when both lights are offered, and its value is the union
            // of the two flags.
            if ((value & LightManagerModes.ReflectedLight) != 0 && (value & LightManagerModes.TransmittedLight) != 0)
                lightModeList.Add(new LightManagerModeHelper("Combined Light", LightManagerModes.ReflectedLight | LightManagerModes.TransmittedLight));
            // Classic is checked last, so it follows Combined Light in the list.
            if ((value & LightManagerModes.Classic) != 0)
                lightModeList.Add(new LightManagerModeHelper("Classic", LightManagerModes.Classic));

            this.OnPropertyChanged("LightModes");
        }

        /// <summary>
        /// Exact equality: a device mode of ReflectedLight | TransmittedLight matches only the
        /// Combined Light entry, and any other mix of several bits matches nothing and gives null.
        /// </summary>
        private LightManagerModeHelper FindLightMode()
        {
            LightManagerModeHelper result = null;
            foreach (LightManagerModeHelper light in lightModeList)
            {
                if (light.Value == this.Device.LightManagerMode)
                {
                    result = light;
                }
            }
            return result;
        }
        #endregion


        #region IsValueEnabled

        /// <summary>
        /// The coupling toggles below share one pattern: compare with the device, write, raise this
        /// view model's own notification, then call ApplyDevice(false). The view therefore
        /// refreshes before the device is applied.
        /// </summary>
        public bool IsCondenserFocusing
        {
            get
            {
                return this.Device.IsCondenserFocusing;
            }
            set
            {
                if (this.Device.IsCondenserFocusing != value)
                {
                    Device.IsCondenserFocusing = value;
                    this.OnPropertyChanged("IsCondenserFocusing");
                    this.ApplyDevice(false);
                }
            }
        }

        public bool IsCurrentFeed
        {
            get
            {
                return this.Device.IsCurrentFeed;
            }
            set
            {
                if (this.Device.IsCurrentFeed != value)
                {
                    Device.IsCurrentFeed = value;
                    this.OnPropertyChanged("IsCurrentFeed");
                    this.ApplyDevice(false);
                }
            }
        }

        public bool IsDazzleProtection
        {
            get
            {
                return this.Device.IsDazzleProtection;
            }
            set
            {
                if (this.Device.IsDazzleProtection != value)
                {
                    Device.IsDazzleProtection = value;
                    this.OnPropertyChanged("IsDazzleProtection");
                    this.ApplyDevice(false);
                }
            }
        }

        public bool IsLightManagerTemporary
        {
            get
            {
                return this.Device.IsLightManagerTemporary;
            }
            set
            {
                if (this.Device.IsLightManagerTemporary != value)
                {
                    Device.IsLightManagerTemporary = value;
                    // Besides its own name, IsLightModeAvailable is raised, because that property
                    // depends on this flag.
                    this.OnPropertyChanged("IsLightManagerTemporary");
                    this.OnPropertyChanged("IsLightModeAvailable");
                    this.ApplyDevice(false);
                }
            }
        }

        public bool IsParfocalCorrection
        {
            get
            {
                return this.Device.IsParfocalCorrection;
            }
            set
            {
                if (this.Device.IsParfocalCorrection != value)
                {
                    Device.IsParfocalCorrection = value;
                    this.OnPropertyChanged("IsParfocalCorrection");
                    this.ApplyDevice(false);
                }
            }
        }

        public bool IsLoadWorkCoupling
        {
            get
            {
                return this.Device.IsLoadWorkCoupling;
            }
            set
            {
                if (this.Device.IsLoadWorkCoupling != value)
                {
                    Device.IsLoadWorkCoupling = value;
                    this.OnPropertyChanged("IsLoadWorkCoupling");
                    this.ApplyDevice(false);
                }
            }
        }

        public bool IsVignettingFreeModeTemporary
        {
            get
            {
                return this.Device.IsVignettingFreeModeTemporary;
            }
            set
            {
                if (this.Device.IsVignettingFreeModeTemporary != value)
                {
                    Device.IsVignettingFreeModeTemporary = value;
                    this.OnPropertyChanged("IsVignettingFreeModeTemporary");
                    this.ApplyDevice(false);
                }
            }
        }

        /// <summary>
        /// Read-only. The laser safety indicator on the light path icon binds to it, and
        /// UpdateLists raises its change after a rebuild.
        /// </summary>
        public bool IsLaserSafety
        {
            get
            {
                return this.Device.IsLaserSafety;
            }
        }
        #endregion // IsValueEnabled


        #region MicroscopeManagerKnobIsEnabled

        /// <summary>
        /// Gets the name of the view model.
        /// </summary>
        /// <value>
        /// The name of the view model.
        /// </value>
        public override string Header
        {
            get
            {
                // With no device the caption is empty; otherwise it is the localized headline,
                // which ToolTip and the popup also use.
                if (this.Device == null)
                    return String.Empty;
                return headerText;
            }
        }

        /// <summary>
        /// Gets the tool tip.
        /// </summary>
        /// <value>
        /// The tool tip.
        /// </value>
        public override string ToolTip
        {
            get
            {
                // Same text and the same no-device rule as Header.
                if (this.Device == null)
                    return String.Empty;
                return headerText;
            }
        }
        #endregion // MicroscopeManagerKnobIsEnabled


        #region Knob Names

        /// <summary>
        /// static readonly, so the lookup runs once for the type. All instances share this string,
        /// and a later language switch does not change it.
        /// </summary>
        private static readonly string headerText = Localizer.Instance.GetString("MicroscopeManagerControl_Popup_Headline", "Microscope Manager");
        #endregion // Knob Names

        #endregion // Properties


        #region Methods

        /// <summary>
        /// Called when the device has been changed.
        /// </summary>
        protected override void OnDeviceChanged()
        {
            // Base handling comes first; the lists and selections are rebuilt only once a device
            // is present.
            base.OnDeviceChanged();

            if (this.Device == null)
                return;

            this.UpdateLists();
        }
        #endregion // Methods


        #region Event Handling

        /// <summary>
        /// Handles the PropertyChanged event of the device.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs" /> instance containing the event data.</param>
        protected override void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.Device_PropertyChanged(sender, e);

            // A new configuration can offer different flags, so all three lists and selections are
            // rebuilt. Each branch returns, because a property name matches at most one case.
            if (e.PropertyName == "Configuration")
            {
                this.UpdateLists();
                return;
            }

            if (e.PropertyName == "ContrastManagerContrastMethod")
            {
                // A change on the device comes back as a selection. Since the device already holds
                // the value, the setter raises SelectedContrastMethod without writing back.
                this.SelectedContrastMethod = this.FindContrastMethod();
                return;
            }

            if (e.PropertyName == "ContrastManagerMode")
            {
                // Same echo-free path for the contrast manager mode: the lookup finds the entry,
                // and the setter skips the device write.
                this.SelectedContrastMode = this.FindContrastMode();
                return;
            }

            if (e.PropertyName == "LightManagerMode")
            {
                // Light mode changes on the device reselect the matching entry, including the
                // Combined Light entry when both light flags are set.
                this.SelectedLightMode = this.FindLightMode();
                return;
            }

            // Relayed so that both the toggle and the light mode availability follow a change made
            // on the device.
            if (e.PropertyName == "IsLightManagerTemporary")
            {
                this.OnPropertyChanged("IsLightManagerTemporary");
                this.OnPropertyChanged("IsLightModeAvailable");
            }
        }
        #endregion // Event Handling



        #region Light Path Button

        /// <summary>
        /// Initializes the light path button information structure.
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            // The base initializer is not called, and no PopupHeadline is assigned here; the
            // headline comes from GetPopupHeadline below.
            this.LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.DropDownContent;

            this.LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.MicroscopeManagerControl";
            this.LightPathButtonInformation.AddIconSource(@"Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightMicroscopeManager");

            // Removing before adding keeps exactly one subscription if initialization runs more
            // than once, so each created icon gets its binding only once.
            this.LightPathButtonInformation.IconCreated -= new EventHandler(LightPathButtonInformation_IconCreated);
            this.LightPathButtonInformation.IconCreated += new EventHandler(LightPathButtonInformation_IconCreated);
        }


        /// <summary>
        /// Gets the popup headline.
        /// </summary>
        /// <returns>The string for the popup headline</returns>
        protected override string GetPopupHeadline()
        {
            // Same no-device rule as Header: an empty headline until a device is assigned.
            if (this.Device == null)
                return String.Empty;
            return headerText;
        }


        /// <summary>
        /// Handles the IconCreated event of the light path button information.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void LightPathButtonInformation_IconCreated(object sender, EventArgs e)
        {
            // Only the microscope manager icon type carries the laser safety property; any other
            // sender is ignored.
            PathOfLightMicroscopeManager microscopeManagerIcon = sender as PathOfLightMicroscopeManager;
            if (microscopeManagerIcon == null)
                return;

            {
                // The binding source is this view model, so the icon follows IsLaserSafety
                // whenever its change is raised, for example by UpdateLists.
                Binding binding = new Binding();
                binding.Source = this;
                binding.Path = new PropertyPath("IsLaserSafety");
                // The converter maps IsLaserSafety to a Visibility value: true shows the
                // indicator, and false collapses it so that it takes no space.
                binding.Converter = CoreControls.ValueConverters.BoolToVisibilityCollapsed;
                microscopeManagerIcon.SetBinding(PathOfLightMicroscopeManager.LaserSafetyVisibilityProperty, binding);
            }
        }
        #endregion // Light Path Button

        /// <summary>
        /// Order matters here. The three lists are rebuilt from the configuration first, selections
        /// are then looked up in the fresh lists, and the availability flags are raised last so
        /// their counts reflect the new lists.
        /// </summary>
        private void UpdateLists()
        {
            if (this.Device == null)
                return;
            // The three calls reach different UpdateList overloads, chosen by the flag type of
            // each configuration value.
            this.UpdateList(Device.Configuration.ContrastManagerContrastMethods);
            this.UpdateList(Device.Configuration.ContrastManagerModes);
            this.UpdateList(Device.Configuration.LightManagerModes);
            // Each selection becomes an instance from the rebuilt list, so its notification fires.
            // The device is not written, because its value already matches.
            this.SelectedContrastMethod = this.FindContrastMethod();
            this.SelectedContrastMode = this.FindContrastMode();
            this.SelectedLightMode = this.FindLightMode();
            this.OnPropertyChanged("IsContrastManagerContrastMethodAvailable");
            this.OnPropertyChanged("IsContrastModeAvailable");
            this.OnPropertyChanged("IsLightModeAvailable");
            this.OnPropertyChanged("IsLaserSafety");
        }
    }
    #endregion // LightPathDeviceViewModels
}

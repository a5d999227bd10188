/*
 * Connects a combined LED light source device to its control panel. Each of the seven LEDs has a
 * requested enable flag and a requested intensity. Their setters write to the device and call
 * ApplyDevice, and read-only actual values come back from the device. Device_PropertyChanged turns
 * device notifications into notifications for derived values such as the emitting flags and IsOn.
 * It also rebuilds two exclusive check pairs, LED or external and gated or continuous, from the
 * actual lamp mode. DeactivateAllLEDs and ReactivateLEDs work as a pair over a static list of LED
 * names shared by all instances, so one instance can undo what another switched off.
 */
using System.Windows;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Compounds.ViewModels
{
    #region CombinedColibriViewModel

    /// <summary>
    /// Every requested setting reaches the device through a setter below, and every view update
    /// comes from Device_PropertyChanged. Besides the four check flags and the static deactivation
    /// record, the class keeps no LED state of its own.
    /// </summary>
    [DeviceViewModel("CombinedColibri")]
    public class CombinedColibriViewModel : SubsettableDeviceViewModel
    {
        #region Member Variables

        #region static
        /// <summary>
        /// List of LEDs which are deactivated because of a certain imaging mode.
        /// Matches with <see cref="DeactivateAllLEDs"/>.
        /// </summary>
        private static System.Collections.Generic.List<string> deactivatedLEDs = null;
        /// <summary>
        /// indicates weather the LEDs are actively deactivated from a certain imaging mode.
        /// </summary>
        private static bool wereLEDsDeactivated = false;
        #endregion


        #region Lamp mode

        // LampMode visualization at the control (independant from live view mode and imaging mode)
        private bool isLEDChecked;
        /// <summary>
        /// Written only together with isLEDChecked and always as its inverse, by the two check
        /// setters and by Device_PropertyChanged. Both fields start false until a lamp mode is
        /// reported or one side is checked.
        /// </summary>
        private bool isExternalChecked;
        // LampMode visualization at the imaging mode tab item
        private bool isGatedChecked;
        /// <summary>
        /// Inverse partner of isGatedChecked. Device_PropertyChanged sets it true for LED and
        /// external lamp modes and false only for gated mode, so the imaging mode pair reads
        /// continuous whenever the lamp is not gated.
        /// </summary>
        private bool isContinuousChecked;

        #endregion

        #endregion


        #region Construction, destruction, cloning
        /// <summary>
        /// Initializes a new instance of the <see cref="CombinedColibriViewModel"/> class.
        /// </summary>
        public CombinedColibriViewModel() : base()
        {
            // If the lamp helper has already finished, the notification is raised at once so a
            // bound view re-reads IsExternalSwitchAvailable. Otherwise the same notification waits
            // for LampHelper_AllLampInitializationsCompleted.
            if (LampHelper.Instance.AllLampsInitialized)
            {
                OnPropertyChanged("IsExternalSwitchAvailable");
            }
            else
            {
                LampHelper.Instance.AllLampInitializationsCompleted += LampHelper_AllLampInitializationsCompleted;
            }
        }
        #endregion



        #region Properties
        /// <summary>
        /// indicator that the LEDs are actively deactivated from a certain imaging mode.
        /// </summary>
        public static bool WereLEDsDeactivated
        {
            // Static, so every instance reports the same value. DeactivateAllLEDs sets it and
            // ReactivateLEDs clears it. Device_PropertyChanged also clears it when the device
            // reports any LED as actually enabled again.
            get { return wereLEDsDeactivated; }
        }

        /// <summary>
        /// Provides access to the combicolibri device.
        /// </summary>
        public new CombinedColibri Device
        {
            set { base.Device = value; }
            // The cast yields null when no device is set and throws when the base holds a device
            // of another type. Most members below use the result without a null check, so they
            // need a device.
            get { return (CombinedColibri)base.Device; }
        }

        /// <summary>
        /// Provides access to the configuration of the Device.
        /// </summary>
        /// <value>The configuration.</value>
        public CombinedColibriConfiguration Configuration
        {
            // Needs a device; unlike Header, this getter has no null check.
            get { return Device.Configuration; }
        }

        /// <summary>
        /// Provides the header for the combicolibri device view.
        /// </summary>
        /// <value>Header name</value>
        public override string Header
        {
            get
            {
                // Without a device the header falls back to a fixed label; with one it shows the
                // configured name.
                if (Device != null)
                {
                    return Device.Configuration.Name;
                }
                else
                    return "Combined Colibri";
            }
        }

        /// <summary>
        /// Gets a value indicating whether this CombinedColibri's LED1 light is visually emitted.
        /// </summary>
        /// <value><c>true</c> if CombinedColibri LED1 light is visually emitting; otherwise, <c>false</c>.</value>
        public bool IsLED1LightEmitting
        {
            get
            {
                // LED1 counts as emitting only if the device reports it actually enabled and its
                // actual intensity is above zero. For example, enabled at 0.0 gives false, and
                // disabled at 50.0 also gives false. The requested values play no part.
                if(ActualIsLED1Enabled 
                    && ActualLED1Intensity > 0.0) 
                    return true; 
                else 
                    return false; 
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether LED1 is enabled for CombinedColibri.
        /// </summary>
        /// <value><c>true</c> if is enabled; otherwise, <c>false</c>.</value>
        public bool IsLED1Enabled
        {
            set
            {
                // The compare avoids an ApplyDevice call when the view writes back the value it
                // already shows. The enable setters pass false to ApplyDevice, and the intensity
                // setters pass true.
                if (Device.IsLED1Enabled != value)
                {
                    Device.IsLED1Enabled = value;
                    ApplyDevice(false);
                }
            }
            // Returns the requested state, which can differ from ActualIsLED1Enabled until the
            // device reports back.
            get { return Device.IsLED1Enabled; }
        }

        /// <summary>
        /// Gets a value indicating whether actual LED1 is enabled for CombinedColibri. Does not necessarily reflect
        /// what the user requested. The actual LED1 state might have been changed or overridden in various processes
        /// </summary>
        /// <value><c>true</c> if is enabled; otherwise, <c>false</c>.</value>
        public bool ActualIsLED1Enabled
        {
            // IsLED1LightEmitting, DeactivateAllLEDs and ReactivateLEDs all decide on this actual
            // state rather than on the requested one.
            get { return Device.ActualIsLED1Enabled; }
        }

        /// <summary>
        /// Gets a value indicating whether this CombinedColibri's LED2 light is visually emitted.
        /// </summary>
        /// <value><c>true</c> if CombinedColibri LED2 light is visually emitting; otherwise, <c>false</c>.</value>
        public bool IsLED2LightEmitting
        {
            get
            {
                // Same rule as LED1: the actual enable flag must be set and the actual intensity
                // must be above zero.
                if (ActualIsLED2Enabled
                    && ActualLED2Intensity > 0.0)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether LED2 is enabled for CombinedColibri.
        /// </summary>
        /// <value><c>true</c> if is enabled; otherwise, <c>false</c>.</value>
        public bool IsLED2Enabled
        {
            set
            {
                // Same guarded write followed by ApplyDevice(false) as for LED1.
                if (Device.IsLED2Enabled != value)
                {
                    Device.IsLED2Enabled = value;
                    ApplyDevice(false);
                }
            }
            get { return Device.IsLED2Enabled; }
        }

        /// <summary>
        /// Gets a value indicating whether actual LED2 is enabled for CombinedColibri. Does not necessarily reflect
        /// what the user requested. The actual LED2 state might have been changed or overridden in various processes
        /// </summary>
        /// <value><c>true</c> if is enabled; otherwise, <c>false</c>.</value>
        public bool ActualIsLED2Enabled
        {
            get { return Device.ActualIsLED2Enabled; }
        }

        /// <summary>
        /// Gets a value indicating whether this CombinedColibri's LED3 light is visually emitted.
        /// </summary>
        /// <value><c>true</c> if CombinedColibri LED3 light is visually emitting; otherwise, <c>false</c>.</value>
        public bool IsLED3LightEmitting
        {
            get
            {
                // Same rule as LED1, applied to LED3's actual values.
                if (ActualIsLED3Enabled
                    && ActualLED3Intensity > 0.0)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether LED3 is enabled for CombinedColibri.
        /// </summary>
        /// <value><c>true</c> if is enabled; otherwise, <c>false</c>.</value>
        public bool IsLED3Enabled
        {
            set
            {
                if (Device.IsLED3Enabled != value)
                {
                    Device.IsLED3Enabled = value;
                    ApplyDevice(false);
                }
            }
            get { return Device.IsLED3Enabled; }
        }

        /// <summary>
        /// Gets a value indicating whether actual LED3 is enabled for CombinedColibri. Does not necessarily reflect
        /// what the user requested. The actual LED3 state might have been changed or overridden in various processes
        /// </summary>
        /// <value><c>true</c> if is enabled; otherwise, <c>false</c>.</value>
        public bool ActualIsLED3Enabled
        {
            get { return Device.ActualIsLED3Enabled; }
        }

        /// <summary>
        /// Gets a value indicating whether this CombinedColibri's LED4 light is visually emitted.
        /// </summary>
        /// <value><c>true</c> if CombinedColibri LED4 light is visually emitting; otherwise, <c>false</c>.</value>
        public bool IsLED4LightEmitting
        {
            get
            {
                // Same rule as LED1, applied to LED4's actual values.
                if (ActualIsLED4Enabled
                    && ActualLED4Intensity > 0.0)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether LED4 is enabled for CombinedColibri.
        /// </summary>
        /// <value><c>true</c> if is enabled; otherwise, <c>false</c>.</value>
        public bool IsLED4Enabled
        {
            set
            {
                if (Device.IsLED4Enabled != value)
                {
                    Device.IsLED4Enabled = value;
                    ApplyDevice(false);
                }
            }
            get { return Device.IsLED4Enabled; }
        }

        /// <summary>
        /// Gets a value indicating whether actual LED4 is enabled for CombinedColibri. Does not necessarily reflect
        /// what the user requested. The actual LED4 state might have been changed or overridden in various processes
        /// </summary>
        /// <value><c>true</c> if is enabled; otherwise, <c>false</c>.</value>
        public bool ActualIsLED4Enabled
        {
            get { return Device.ActualIsLED4Enabled; }
        }

        /// <summary>
        /// Gets a value indicating whether this CombinedColibri's LED1_2 light is visually emitted.
        /// </summary>
        /// <value><c>true</c> if CombinedColibri LED1_2 light is visually emitting; otherwise, <c>false</c>.</value>
        public bool IsLED1_2LightEmitting
        {
            get
            {
                // The second set of LEDs uses the same emitting rule. IsOn also reads these
                // flags.
                if (ActualIsLED1_2Enabled
                    && ActualLED1_2Intensity > 0.0)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether LED1_2 is enabled for CombinedColibri.
        /// </summary>
        /// <value><c>true</c> if is enabled; otherwise, <c>false</c>.</value>
        public bool IsLED1_2Enabled
        {
            set
            {
                // Same guarded write and ApplyDevice(false) pattern, here for the second set of
                // LEDs.
                if (Device.IsLED1_2Enabled != value)
                {
                    Device.IsLED1_2Enabled = value;
                    ApplyDevice(false);
                }
            }
            get { return Device.IsLED1_2Enabled; }
        }

        /// <summary>
        /// Gets a value indicating whether actual LED1_2 is enabled for CombinedColibri. Does not necessarily reflect
        /// what the user requested. The actual LED1_2 state might have been changed or overridden in various processes
        /// </summary>
        /// <value><c>true</c> if is enabled; otherwise, <c>false</c>.</value>
        public bool ActualIsLED1_2Enabled
        {
            get { return Device.ActualIsLED1_2Enabled; }
        }

        /// <summary>
        /// Gets a value indicating whether this CombinedColibri's LED2_2 light is visually emitted.
        /// </summary>
        /// <value><c>true</c> if CombinedColibri LED2_2 light is visually emitting; otherwise, <c>false</c>.</value>
        public bool IsLED2_2LightEmitting
        {
            get
            {
                if (ActualIsLED2_2Enabled
                    && ActualLED2_2Intensity > 0.0)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether LED2_2 is enabled for CombinedColibri.
        /// </summary>
        /// <value><c>true</c> if is enabled; otherwise, <c>false</c>.</value>
        public bool IsLED2_2Enabled
        {
            set
            {
                if (Device.IsLED2_2Enabled != value)
                {
                    Device.IsLED2_2Enabled = value;
                    ApplyDevice(false);
                }
            }
            get { return Device.IsLED2_2Enabled; }
        }

        /// <summary>
        /// Gets a value indicating whether actual LED2_2 is enabled for CombinedColibri. Does not necessarily reflect
        /// what the user requested. The actual LED2_2 state might have been changed or overridden in various processes
        /// </summary>
        /// <value><c>true</c> if is enabled; otherwise, <c>false</c>.</value>
        public bool ActualIsLED2_2Enabled
        {
            get { return Device.ActualIsLED2_2Enabled; }
        }

        /// <summary>
        /// Gets a value indicating whether this CombinedColibri's LED3_2 light is visually emitted.
        /// </summary>
        /// <value><c>true</c> if CombinedColibri LED3_2 light is visually emitting; otherwise, <c>false</c>.</value>
        public bool IsLED3_2LightEmitting
        {
            get
            {
                if (ActualIsLED3_2Enabled
                    && ActualLED3_2Intensity > 0.0)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether LED3_2 is enabled for CombinedColibri.
        /// </summary>
        /// <value><c>true</c> if is enabled; otherwise, <c>false</c>.</value>
        public bool IsLED3_2Enabled
        {
            set
            {
                if (Device.IsLED3_2Enabled != value)
                {
                    Device.IsLED3_2Enabled = value;
                    ApplyDevice(false);
                }
            }
            get { return Device.IsLED3_2Enabled; }
        }

        /// <summary>
        /// Gets a value indicating whether actual LED3_2 is enabled for CombinedColibri. Does not necessarily reflect
        /// what the user requested. The actual LED3_2 state might have been changed or overridden in various processes
        /// </summary>
        /// <value><c>true</c> if is enabled; otherwise, <c>false</c>.</value>
        public bool ActualIsLED3_2Enabled
        {
            get { return Device.ActualIsLED3_2Enabled; }
        }

        /// <summary>
        /// Gets or sets the LED1 intensity.
        /// </summary>
        /// <value>The LED1 intensity.</value>
        public double LED1Intensity
        {
            set
            {
                // Exact double comparison: any difference, however small, reaches the device, and
                // an equal value skips the call. ApplyDevice gets true here, unlike the enable and
                // lamp mode setters.
                if (Device.LED1Intensity != value)
                {
                    Device.LED1Intensity = value;
                    ApplyDevice(true);
                }
            }
            // The requested intensity; the intensity the device actually uses is
            // ActualLED1Intensity.
            get { return Device.LED1Intensity; }
        }

        /// <summary>
        /// Gets or sets the LED2 intensity.
        /// </summary>
        /// <value>The LED2 intensity.</value>
        public double LED2Intensity
        {
            set
            {
                if (Device.LED2Intensity != value)
                {
                    Device.LED2Intensity = value;
                    ApplyDevice(true);
                }
            }
            get { return Device.LED2Intensity; }
        }

        /// <summary>
        /// Gets or sets the LED3 intensity.
        /// </summary>
        /// <value>The LED3 intensity.</value>
        public double LED3Intensity
        {
            set
            {
                if (Device.LED3Intensity != value)
                {
                    Device.LED3Intensity = value;
                    ApplyDevice(true);
                }
            }
            get { return Device.LED3Intensity; }
        }

        /// <summary>
        /// Gets or sets the LED4 intensity.
        /// </summary>
        /// <value>The LED4 intensity.</value>
        public double LED4Intensity
        {
            set
            {
                if (Device.LED4Intensity != value)
                {
                    Device.LED4Intensity = value;
                    ApplyDevice(true);
                }
            }
            get { return Device.LED4Intensity; }
        }

        /// <summary>
        /// Gets or sets the LED1_2 intensity.
        /// </summary>
        /// <value>The LED1_2 intensity.</value>
        public double LED1_2Intensity
        {
            set
            {
                if (Device.LED1_2Intensity != value)
                {
                    Device.LED1_2Intensity = value;
                    ApplyDevice(true);
                }
            }
            get { return Device.LED1_2Intensity; }
        }

        /// <summary>
        /// Gets or sets the LED2_2 intensity.
        /// </summary>
        /// <value>The LED2_2 intensity.</value>
        public double LED2_2Intensity
        {
            set
            {
                if (Device.LED2_2Intensity != value)
                {
                    Device.LED2_2Intensity = value;
                    ApplyDevice(true);
                }
            }
            get { return Device.LED2_2Intensity; }
        }

        /// <summary>
        /// Gets or sets the LED3_2 intensity.
        /// </summary>
        /// <value>The LED3_2 intensity.</value>
        public double LED3_2Intensity
        {
            set
            {
                if (Device.LED3_2Intensity != value)
                {
                    Device.LED3_2Intensity = value;
                    ApplyDevice(true);
                }
            }
            get { return Device.LED3_2Intensity; }
        }


        /// <summary>
        /// Gets the actual LED1 intensity. 
        /// </summary>
        /// <value>The actual LED1 intensity.</value>
        public double ActualLED1Intensity
        {
            // Device-reported intensity. Together with ActualIsLED1Enabled, it decides whether
            // LED1 is emitting.
            get { return Device.ActualLED1Intensity; }
        }

        /// <summary>
        /// Gets the actual LED2 intensity. 
        /// </summary>
        /// <value>The actual LED2 intensity.</value>
        public double ActualLED2Intensity
        {
            get { return Device.ActualLED2Intensity; }
        }

        /// <summary>
        /// Gets the actual LED3 intensity. 
        /// </summary>
        /// <value>The actual LED3 intensity.</value>
        public double ActualLED3Intensity
        {
            get { return Device.ActualLED3Intensity; }
        }

        /// <summary>
        /// Gets the actual LED4 intensity.
        /// </summary>
        /// <value>The actual LED4 intensity.</value>
        public double ActualLED4Intensity
        {
            get { return Device.ActualLED4Intensity; }
        }

        /// <summary>
        /// Gets the actual LED1_2 intensity. 
        /// </summary>
        /// <value>The actual LED1_2 intensity.</value>
        public double ActualLED1_2Intensity
        {
            get { return Device.ActualLED1_2Intensity; }
        }

        /// <summary>
        /// Gets the actual LED2_2 intensity. 
        /// </summary>
        /// <value>The actual LED2_2 intensity.</value>
        public double ActualLED2_2Intensity
        {
            get { return Device.ActualLED2_2Intensity; }
        }

        /// <summary>
        /// Gets the actual LED3_2 intensity. 
        /// </summary>
        /// <value>The actual LED3_2 intensity.</value>
        public double ActualLED3_2Intensity
        {
            get { return Device.ActualLED3_2Intensity; }
        }

        /// <summary>
        /// Gets or sets a value indicating the CombinedColibri lamp mode.
        /// </summary>
        /// <value>The CombinedColibri lamp mode.</value>
        public ColibriMode LampMode
        {
            set
            {
                // Also reached from the check setters; for example, checking gated writes
                // GatedMode here. The compare means that writing the current mode again does not
                // call ApplyDevice.
                if (Device.LampMode != value)
                {
                    Device.LampMode = value;
                    ApplyDevice(false);
                }
            }
            get { return Device.LampMode; }
        }

        /// <summary>
        /// Gets a value indicating the actual CombinedColibri lamp mode, which does not necessarily reflect what the 
        /// user requested. The actual CombinedColibri lamp mode might have been changed or overridden in various 
        /// processes
        /// </summary>
        /// <value>The actual CombinedColibri lamp mode.</value>
        public ColibriMode ActualLampMode
        {
            // Device_PropertyChanged rebuilds all four check flags from this value, not from
            // LampMode.
            get { return Device.ActualLampMode; }
        }

        /// <summary>
        /// Gets a value that indicates whether the external switch is available.
        /// </summary>
        /// <value>
        /// The availability of the external switch, as an instance of <see cref="bool"/>.
        /// </value>
        public bool IsExternalSwitchAvailable
        {
            // Read from the lamp helper singleton on every access. The view re-reads it only when
            // this property is raised, which happens at construction, after lamp initialization
            // and on Configuration changes.
            get { return !ComponentId.IsNullOrEmpty(LampHelper.Instance.ColibriAttachedLamp); }
        }

        /// <summary>
        /// Gets whether CombinedColibri is set to LED or external.
        /// Sets CombinedColibri to LED.
        /// </summary>
        public bool IsLEDChecked
        {
            set
            {
                // The guard ends the chain here. The partner field is written directly rather than
                // through its setter, so the two setters never call each other.
                if (this.isLEDChecked != value)
                {
                    this.isLEDChecked = value;
                    OnPropertyChanged("IsLEDChecked");

                    // Keeps the pair exclusive; for example, checking LED clears external in the
                    // same step.
                    this.isExternalChecked = !this.isLEDChecked;
                    OnPropertyChanged("IsExternalChecked");

                    // Only a true value writes a mode. Unchecking LED sets isExternalChecked but
                    // leaves LampMode as it was.
                    if (this.isLEDChecked)
                    {
                        this.LampMode = ColibriMode.LedMode;
                    }
                }
            }
            get { return this.isLEDChecked; }
        }

        /// <summary>
        /// Gets whether ACTUAL CombinedColibri is set to LED and ACTUAL Requested LampMode is LED.
        /// </summary>
        public bool ActualIsLEDChecked
        {
            // True only when both values are LED mode. For example, a requested LedMode while the
            // device still reports GatedMode gives false.
            get { return ((ActualLampMode == ColibriMode.LedMode) && (LampMode == ColibriMode.LedMode)); }
        }

        /// <summary>
        /// Gets whether CombinedColibri is set to LED or external.
        /// Sets CombinedColibri to external.
        /// </summary>
        public bool IsExternalChecked
        {
            set
            {
                // Mirror of IsLEDChecked. The partner field is written directly, and only a true
                // value writes a lamp mode, here ExternalMode.
                if (this.isExternalChecked != value)
                {
                    this.isExternalChecked = value;
                    OnPropertyChanged("IsExternalChecked");
                    
                    this.isLEDChecked = !this.isExternalChecked;
                    OnPropertyChanged("IsLEDChecked");

                    if (this.isExternalChecked)
                    {
                        this.LampMode = ColibriMode.ExternalMode;
                    }
                }
            }
            get { return this.isExternalChecked; }
        }

        /// <summary>
        /// Gets whether CombinedColibri is set to gated or continuous.
        /// Sets CombinedColibri to gated.
        /// </summary>
        public bool IsGatedChecked
        {
            set
            {
                // Same guarded pattern for the imaging mode pair; a true value writes GatedMode.
                if (this.isGatedChecked != value)
                {
                    this.isGatedChecked = value;
                    OnPropertyChanged("IsGatedChecked");

                    this.isContinuousChecked = !this.isGatedChecked;
                    OnPropertyChanged("IsContinuousChecked");

                    if (this.isGatedChecked)
                    {
                        this.LampMode = ColibriMode.GatedMode;
                    }
                }
            }
            get { return this.isGatedChecked; }
        }

        /// <summary>
        /// Gets whether CombinedColibri is set to gated or continuous.
        /// Sets CombinedColibri to continuous.
        /// </summary>
        public bool IsContinuousChecked
        {
            set
            {
                // This setter has no change guard, so every write raises both notifications. A
                // true value writes LedMode even when nothing changed, and LampMode's own compare
                // then skips ApplyDevice if the mode is already LedMode.
                this.isContinuousChecked = value;
                OnPropertyChanged("IsContinuousChecked");

                this.isGatedChecked = !this.isContinuousChecked;
                OnPropertyChanged("IsGatedChecked");

                if (this.isContinuousChecked)
                {
                    // Continuous is expressed as LedMode, the same value IsLEDChecked writes, so
                    // both flags map to one device mode.
                    this.LampMode = ColibriMode.LedMode;
                }
            }
            get { return this.isContinuousChecked; }
        }

        /// <summary>
        /// Gets value indicating whether the any LED light is emitted.
        /// </summary>
        /// <value><c>true</c> if any LED light is emitted; otherwise, <c>false</c>.</value>
        public bool IsOn
        {
            get
            {
                // Ors the emitting flags of LED1 to LED4 and of the second set of LEDs.
                return IsLED1LightEmitting || IsLED2LightEmitting || IsLED3LightEmitting || IsLED4LightEmitting
                    || IsLED1_2LightEmitting || IsLED2_2LightEmitting || IsLED3_2LightEmitting;
            }
        }

        #endregion


        #region Public Methods

        /// <summary>
        /// Deactivate all active LEDs (that means apply a state of "off") and remember them. So they can be reactivated by <see cref="ReactivateLEDs"/>
        /// </summary>
        public void DeactivateAllLEDs()
        {
            // Created on first use and static, so the record of switched-off LEDs lasts across
            // instances and across calls.
            if (deactivatedLEDs == null)
            {
                deactivatedLEDs = new System.Collections.Generic.List<string>();
            }

            // Tests the actual state but clears the requested flag. The Contains check stores each
            // name once; for example, two calls that both find LED1 on still store LED1 a single
            // time.
            if (Device.ActualIsLED1Enabled)
            {
                if (!deactivatedLEDs.Contains("LED1"))
                {
                    deactivatedLEDs.Add("LED1");
                }
                Device.IsLED1Enabled = false;
            }
            if (Device.ActualIsLED2Enabled)
            {
                if (!deactivatedLEDs.Contains("LED2"))
                {
                    deactivatedLEDs.Add("LED2");
                }
                Device.IsLED2Enabled = false;
            }
            if (Device.ActualIsLED3Enabled)
            {
                if (!deactivatedLEDs.Contains("LED3"))
                {
                    deactivatedLEDs.Add("LED3");
                }
                Device.IsLED3Enabled = false;
            }
            if (Device.ActualIsLED4Enabled)
            {
                if (!deactivatedLEDs.Contains("LED4"))
                {
                    deactivatedLEDs.Add("LED4");
                }
                Device.IsLED4Enabled = false;
            }
            if (Device.ActualIsLED1_2Enabled)
            {
                if (!deactivatedLEDs.Contains("LED1_2"))
                {
                    deactivatedLEDs.Add("LED1_2");
                }
                Device.IsLED1_2Enabled = false;
            }
            if (Device.ActualIsLED2_2Enabled)
            {
                if (!deactivatedLEDs.Contains("LED2_2"))
                {
                    deactivatedLEDs.Add("LED2_2");
                }
                Device.IsLED2_2Enabled = false;
            }
            if (Device.ActualIsLED3_2Enabled)
            {
                if (!deactivatedLEDs.Contains("LED3_2"))
                {
                    deactivatedLEDs.Add("LED3_2");
                }
                Device.IsLED3_2Enabled = false;
            }


            // When the record is empty, the method returns without applying or marking anything.
            // The list is cleared only by ReactivateLEDs, so names left from an earlier call let
            // the method go on even when no LED is on now.
            if (deactivatedLEDs.Count == 0)
            {
                return;
            }

            // apply device
            ApplyDevice(false);


            // mark parameters in collection inactive
            foreach (ParameterCollection parameterCollection in Device.TargetParameterGroup)
            {
                // Selects the parameter collections of all seven LEDs by component id and sets
                // IsActivated on each. Collections with other ids are left alone.
                if ((parameterCollection.Id == ComponentIds.LED1) 
                    || ((parameterCollection.Id == ComponentIds.LED2)
                    || ((parameterCollection.Id == ComponentIds.LED3)
                    || ((parameterCollection.Id == ComponentIds.LED4)
                    || (parameterCollection.Id == ComponentIds.LED1_2)
                    || ((parameterCollection.Id == ComponentIds.LED2_2)
                    || (parameterCollection.Id == ComponentIds.LED3_2))))))
                {
                    parameterCollection.IsActivated = true;
                }
            }

            // Set only after ApplyDevice. The notification is raised from this instance although
            // the flag is static, so other instances are not notified here.
            wereLEDsDeactivated = true;
            OnPropertyChanged("WereLEDsDeactivated");
        }

        /// <summary>
        /// Reactivate all LEDs that where deactivated by <see cref="DeactivateAllLEDs"/>
        /// </summary>
        public void ReactivateLEDs()
        {
            // Returns early and keeps the record when nothing was recorded, or when any of LED1 to
            // LED4 is actually enabled, for example after one was switched back on by hand.
            if (deactivatedLEDs == null || deactivatedLEDs.Count == 0 || Device.ActualIsLED1Enabled || Device.ActualIsLED2Enabled || Device.ActualIsLED3Enabled || Device.ActualIsLED4Enabled)
            {
                return;
            }

            // Maps each stored name back to its enable flag, using the same literals
            // DeactivateAllLEDs adds. A name that matches none of them is skipped.
            foreach (string led in deactivatedLEDs)
            {
                if (led == "LED1")
                {
                    Device.IsLED1Enabled = true;
                }
                else if (led == "LED2")
                {
                    Device.IsLED2Enabled = true;
                }
                else if (led == "LED3")
                {
                    Device.IsLED3Enabled = true;
                }
                else if (led == "LED4")
                {
                    Device.IsLED4Enabled = true;
                }
                else if (led == "LED1_2")
                {
                    Device.IsLED1_2Enabled = true;
                }
                else if (led == "LED2_2")
                {
                    Device.IsLED2_2Enabled = true;
                }
                else if (led == "LED3_2")
                {
                    Device.IsLED3_2Enabled = true;
                }
            }

            // apply device
            ApplyDevice(false);
            // Cleared only after ApplyDevice, so the next DeactivateAllLEDs starts a fresh record.
            deactivatedLEDs.Clear();
            wereLEDsDeactivated = false;
            OnPropertyChanged("WereLEDsDeactivated");
        }
        #endregion


        #region Device Processing

        /// <summary>
        /// Gets called when the device is changed.
        /// </summary>
        protected override void Device_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Base handling runs first; the checks below only add notifications for values derived
            // in this class.
            base.Device_PropertyChanged(sender, e);

            // reset was happened......
            if (e.PropertyName.Equals("ActualIsLED1Enabled", System.StringComparison.Ordinal) && Device.ActualIsLED1Enabled || e.PropertyName.Equals("ActualIsLED2Enabled", System.StringComparison.Ordinal) && Device.ActualIsLED2Enabled || e.PropertyName.Equals("ActualIsLED3Enabled", System.StringComparison.Ordinal) && Device.ActualIsLED3Enabled || e.PropertyName.Equals("ActualIsLED4Enabled", System.StringComparison.Ordinal) && Device.ActualIsLED4Enabled || e.PropertyName.Equals("ActualIsLED1_2Enabled", System.StringComparison.Ordinal) && Device.ActualIsLED1_2Enabled || e.PropertyName.Equals("ActualIsLED2_2Enabled", System.StringComparison.Ordinal) && Device.ActualIsLED2_2Enabled || e.PropertyName.Equals("ActualIsLED3_2Enabled", System.StringComparison.Ordinal) && Device.ActualIsLED3_2Enabled)
            {
                // Any LED reported as actually enabled ends the deactivated state, but the stored
                // names remain for ReactivateLEDs. This check sits outside the chain below, so the
                // matching emitting notification is still raised.
                wereLEDsDeactivated = false;
                OnPropertyChanged("WereLEDsDeactivated");
            }

            // An empty property name means that every property changed, so the check flags are
            // rebuilt in that case too.
            if (e.PropertyName.Equals("ActualLampMode", System.StringComparison.Ordinal) || e.PropertyName.Equals(string.Empty, System.StringComparison.Ordinal))
            {
                // update checkboxes for device control
                if (ActualLampMode == ColibriMode.LedMode)
                {
                    // Fields are written directly rather than through the setters, so mirroring
                    // the device never writes LampMode back to it.
                    isLEDChecked = true;
                    OnPropertyChanged("IsLEDChecked");

                    isExternalChecked = false;
                    OnPropertyChanged("IsExternalChecked");

                    // update checkboxes for imaging mode
                    isContinuousChecked = true;
                    OnPropertyChanged("IsContinuousChecked");

                    isGatedChecked = false;
                    OnPropertyChanged("IsGatedChecked");
                }
                else if (ActualLampMode == ColibriMode.ExternalMode)
                {
                    // External mode leaves the imaging pair on continuous, the same as LED mode.
                    isLEDChecked = false;
                    OnPropertyChanged("IsLEDChecked");

                    isExternalChecked = true;
                    OnPropertyChanged("IsExternalChecked");

                    // update checkboxes for imaging mode
                    isContinuousChecked = true;
                    OnPropertyChanged("IsContinuousChecked");

                    isGatedChecked = false;
                    OnPropertyChanged("IsGatedChecked");
                }
                else if (ActualLampMode == ColibriMode.GatedMode)
                {
                    // update checkboxes for imaging mode
                    isGatedChecked = true;
                    // In gated mode, the device control pair still shows LED rather than external.
                    OnPropertyChanged("IsGatedChecked");

                    isContinuousChecked = false;
                    OnPropertyChanged("IsContinuousChecked");

                    // set the checkbox as the imaging mode is all over lit
                    isLEDChecked = true;
                    OnPropertyChanged("IsLEDChecked");

                    isExternalChecked = false;
                    OnPropertyChanged("IsExternalChecked");
                }
                // Raised for every lamp mode. A mode other than the three above leaves all four
                // check flags as they were.
                OnPropertyChanged("ActualIsLEDChecked");
            }
            else if (e.PropertyName.Equals("ActualIsLED1Enabled", System.StringComparison.Ordinal) || e.PropertyName.Equals("ActualLED1Intensity", System.StringComparison.Ordinal))
            {
                // Either input of IsLED1LightEmitting can change its result, so both trigger it,
                // together with IsOn.
                OnPropertyChanged("IsLED1LightEmitting");
                OnPropertyChanged("IsOn");
            }
            else if (e.PropertyName.Equals("ActualIsLED2Enabled", System.StringComparison.Ordinal) || e.PropertyName.Equals("ActualLED2Intensity", System.StringComparison.Ordinal))
            {
                OnPropertyChanged("IsLED2LightEmitting");
                OnPropertyChanged("IsOn");
            }
            else if (e.PropertyName.Equals("ActualIsLED3Enabled", System.StringComparison.Ordinal) || e.PropertyName.Equals("ActualLED3Intensity", System.StringComparison.Ordinal))
            {
                OnPropertyChanged("IsLED3LightEmitting");
                OnPropertyChanged("IsOn");
            }
            else if (e.PropertyName.Equals("ActualIsLED4Enabled", System.StringComparison.Ordinal) || e.PropertyName.Equals("ActualLED4Intensity", System.StringComparison.Ordinal))
            {
                OnPropertyChanged("IsLED4LightEmitting");
                OnPropertyChanged("IsOn");
            }
            else if (e.PropertyName.Equals("ActualIsLED1_2Enabled", System.StringComparison.Ordinal) || e.PropertyName.Equals("ActualLED1_2Intensity", System.StringComparison.Ordinal))
            {
                // Same pairing of actual enable flag and actual intensity for the second set of
                // LEDs.
                OnPropertyChanged("IsLED1_2LightEmitting");
                OnPropertyChanged("IsOn");
            }
            else if (e.PropertyName.Equals("ActualIsLED2_2Enabled", System.StringComparison.Ordinal) || e.PropertyName.Equals("ActualLED2_2Intensity", System.StringComparison.Ordinal))
            {
                OnPropertyChanged("IsLED2_2LightEmitting");
                OnPropertyChanged("IsOn");
            }
            else if (e.PropertyName.Equals("ActualIsLED3_2Enabled", System.StringComparison.Ordinal) || e.PropertyName.Equals("ActualLED3_2Intensity", System.StringComparison.Ordinal))
            {
                OnPropertyChanged("IsLED3_2LightEmitting");
                OnPropertyChanged("IsOn");
            }
            else if (e.PropertyName.Equals("ActualIsClosed", System.StringComparison.Ordinal))
            {
                OnPropertyChanged("ExternalShutterHeader");
            }
            else if (e.PropertyName.Equals("Configuration"))
            {
                // With no lamp attached, the external choice is unavailable, so LED is forced on
                // through the property. Its setter also writes LedMode to the device.
                if (!this.isLEDChecked && ComponentId.IsNullOrEmpty(LampHelper.Instance.ColibriAttachedLamp))
                {
                    IsLEDChecked = true;
                }
                OnPropertyChanged("IsExternalSwitchAvailable");
            }
        }

        /// <summary>
        /// Initializes the light path button information.
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            // Advanced mode is hidden for this device. The control and the icon are given as
            // strings in the form assembly;type name.
            LightPathButtonInformation.AdvancedModeVisibility = Visibility.Collapsed;
            LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.Switch;
            LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Compounds.Controls.CombinedColibriControl";
            LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightColibri");
            // The headline comes from GetPopupHeadline, which this class inherits.
            LightPathButtonInformation.PopupHeadline = GetPopupHeadline();
        }
        #endregion


        #region private methods
        /// <summary>
        /// Lamps the helper_ all lamp initialization completed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LampHelper_AllLampInitializationsCompleted(object sender, System.EventArgs e)
        {
            // Detaches from the lamp helper and raises the notification; the value is read again
            // from the lamp helper when the view asks for it.
            LampHelper.Instance.AllLampInitializationsCompleted -= LampHelper_AllLampInitializationsCompleted;
            OnPropertyChanged("IsExternalSwitchAvailable");
        }
        #endregion
    }
    #endregion
}

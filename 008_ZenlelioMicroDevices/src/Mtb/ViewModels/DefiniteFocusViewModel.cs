/*
 * Presents the focus-stabilizing device. Its status feeds a header and two flags that drive the
 * light-path icon, and its periodic mode feeds a pair of on/off check boxes. User changes are
 * written to the device and applied. Device notifications come back through
 * Device_PropertyChanged, which raises the matching view-model notifications. OnDeviceChanged
 * seeds the check-box pair from the device's actual periodic state. The IconCreated handler binds
 * the icon to this view model once it exists. Two hardware functions, stabilize-now and
 * initialize-on-current-position, are started without waiting for them.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources.Icons;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    /// <summary>
    /// DeviceViewModel for the DefiniteFocus device
    /// </summary>
    [DeviceViewModel("MTBFocusStabilizer")]
    public class DefiniteFocusViewModel : LightPathDeviceViewModel
    {
        #region Variables

        /// <summary>
        /// Looked up once when the type is initialized and shared by the popup headline and the
        /// tooltip, so it stays fixed for the life of the process.
        /// </summary>
        private static readonly string DisplayName = Localizer.Instance.GetString("DefiniteFocusViewModel_DisplayName", "Definite Focus");
        /// <summary>
        /// The two check-box backing fields both start false. They become exact opposites only once
        /// SetDependencies runs with a device attached.
        /// </summary>
        private bool isStabilizingPeriodicallyOnChecked = false;
        private bool isStabilizingPeriodicallyOffChecked = false;
        public static string PeriodUnit => "s";

        #endregion Variables

        #region Properties

        /// <summary>
        /// The underlying hardware device
        /// </summary>
        public DefiniteFocus Device
        {
            get => (DefiniteFocus)base.Device;
            set => base.Device = value;
        }

        /// <summary>
        /// The device configuration
        /// </summary>
        public DefiniteFocusConfiguration Configuration => Device.Configuration;

        /// <summary>
        /// Gets the header text.
        /// </summary>
        public override string Header => ActualStatus.ToString();

        /// <summary>
        /// Gets the tool tip.
        /// </summary>
        /// <value>The tool tip.</value>
        public override string ToolTip => DisplayName + (IsConnectedToHardwareSetting ? ": " + ConnectedToHardwareSettingToolTip : string.Empty);

        /// <summary>
        /// Stabilization period in ms
        /// </summary>
        public int Period
        {
            // The view shows the requested period held on the device object, not ActualPeriod,
            // which the device reports separately.
            get => Device.Period;

            set
            {
                // The period is written and applied only on a real change. The true argument
                // passed to ApplyDevice differs from the false used by the exclusive-mode setter.
                if (Device.Period != value)
                {
                    Device.Period = value;
                    ApplyDevice(true);
                }
            }
        }

        /// <summary>
        /// Actual stabilization period in s
        /// </summary>
        public int ActualPeriod => Device.ActualPeriod;

        /// <summary>
        /// Actual status of stabilization
        /// </summary>
        public DefiniteFocusStatus ActualStatus => Device.ActualStatus;

        /// <summary>
        /// Actual deviation from definite focus position in µm
        /// </summary>
        public double ActualDeviation => Device.ActualDeviation;

        /// <summary>
        /// Whether the exclusive mode is on or not
        /// </summary>
        public bool IsExclusiveModeEnabled
        {
            get => Device.IsExclusiveModeEnabled;

            set
            {
                // Writes and applies only when the value differs, so rebinding the current state
                // sends nothing to the hardware.
                if (Device.IsExclusiveModeEnabled != value)
                {
                    Device.IsExclusiveModeEnabled = value;
                    ApplyDevice(false);
                }
            }
        }

        /// <summary>
        /// Whether the periodical refocusing, changing its focus value after a certain time period (denoted by "Period"),is on or off
        /// </summary>
        public bool IsStabilizingPeriodicallyOnChecked
        {
            get => isStabilizingPeriodicallyOnChecked;

            set
            {
                // The device is updated and applied before the local field changes. As a result,
                // the notification that follows describes a request that has already been sent.
                if (isStabilizingPeriodicallyOnChecked != value)
                {
                    Device.IsStabilizingPeriodically = value;
                    Apply();

                    isStabilizingPeriodicallyOnChecked = value;
                    OnPropertyChanged(nameof(IsStabilizingPeriodicallyOnChecked));

                    // Checking On clears Off, so the two boxes behave like radio buttons.
                    // Unchecking On leaves Off alone, so both can read false until the device
                    // reports its actual state.
                    if (isStabilizingPeriodicallyOnChecked)
                    {
                        isStabilizingPeriodicallyOffChecked = false;
                        OnPropertyChanged(nameof(IsStabilizingPeriodicallyOffChecked));
                    }
                }
            }
        }

        /// <summary>
        /// Whether the periodical refocusing, changing its focus value after a certain time period (denoted by "Period"),is on or off
        /// </summary>
        public bool IsStabilizingPeriodicallyOffChecked
        {
            get => isStabilizingPeriodicallyOffChecked;

            set
            {
                if (isStabilizingPeriodicallyOffChecked != value)
                {
                    // Off is the inverse of On: checking it requests periodic stabilization off,
                    // and unchecking it requests it on.
                    Device.IsStabilizingPeriodically = !value;
                    Apply();

                    isStabilizingPeriodicallyOffChecked = value;
                    OnPropertyChanged(nameof(IsStabilizingPeriodicallyOffChecked));

                    // Mirrors the On setter: checking Off clears On, and unchecking Off leaves On
                    // unchanged.
                    if (isStabilizingPeriodicallyOffChecked)
                    {
                        isStabilizingPeriodicallyOnChecked = false;
                        OnPropertyChanged(nameof(IsStabilizingPeriodicallyOnChecked));
                    }
                }
            }
        }

        /// <summary>
        /// Whether the periodical InitializeOnCurrentPosition is on or off
        /// </summary>
        public bool ActualIsInitialized => Device.ActualIsInitialized;

        /// <summary>
        /// Indicates whether the definite focus is on or off.
        /// </summary>
        public bool IsDefiniteFocusOn => (ActualStatus == DefiniteFocusStatus.Mode) || (ActualStatus == DefiniteFocusStatus.ModeAndActive);

        /// <summary>
        /// Indicates whether the stabilization is on working or not.
        /// </summary>
        public bool IsDefiniteFocusWorking => (ActualStatus == DefiniteFocusStatus.ModeAndActive) || (ActualStatus == DefiniteFocusStatus.Active);

        #endregion Properties

        #region Methods

        /// <summary>
        /// Starts the stabilization now (only works when stabilization is off).
        /// </summary>
        public void StartStabilizationNow()
        {
            // The device builds the stabilize function. It is given a localized name and then
            // started asynchronously, and this method returns without waiting for it to finish.
            HardwareFunction function = Device.StabilizeNow();
            function.Name = Localizer.Instance.GetString("DefiniteFocusViewModel_StabilizeNowFunctionName", "Stabilize");
            function.ExecuteAsync();
        }

        /// <summary>
        /// Initializes the device from new when switching off will not change the setting anymore.
        /// </summary>
        public void InitializeOnCurrentPosition()
        {
            // Built and started in the same way as the stabilize function, but keeps whatever name
            // the device gave it.
            HardwareFunction function = Device.InitializeOnCurrentPosition();
            function.ExecuteAsync();
        }

        #endregion Methods

        #region LightPathDeviceViewModel overriden

        /// <summary>
        /// Notification to all code which need to be executed when the device changes
        /// </summary>
        protected override void OnDeviceChanged()
        {
            // The base runs first, so Device already refers to the new device, or is null after a
            // detach.
            base.OnDeviceChanged();

            // Returning here keeps SetDependencies from dereferencing a missing device.
            if (Device == null)
            {
                return;
            }

            // The check-box fields are overwritten from the device's actual periodic state. The
            // notifications that follow make bindings re-read them along with the status header.
            SetDependencies();

            OnPropertyChanged(nameof(IsStabilizingPeriodicallyOnChecked));
            OnPropertyChanged(nameof(IsStabilizingPeriodicallyOffChecked));
            OnPropertyChanged(nameof(Header));
        }

        /// <summary>
        /// Handles the Device's PropertyChanged event
        /// </summary>
        protected override void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.Device_PropertyChanged(sender, e);

            switch (e.PropertyName)
            {
                // One status change drives three values: the header text and both icon flags. For
                // example, status Active gives IsDefiniteFocusOn false and IsDefiniteFocusWorking
                // true.
                case "ActualStatus":
                    {
                        OnPropertyChanged(nameof(Header));
                        OnPropertyChanged(nameof(IsDefiniteFocusOn));
                        OnPropertyChanged(nameof(IsDefiniteFocusWorking));
                        break;
                    }

                // The device's reported periodic state overrides any pending user choice and
                // restores the pair to exactly one checked box.
                case "ActualIsStabilizingPeriodically":
                    {
                        SetDependencies();

                        OnPropertyChanged(nameof(IsStabilizingPeriodicallyOnChecked));
                        OnPropertyChanged(nameof(IsStabilizingPeriodicallyOffChecked));
                        break;
                    }

                default:
                    break;
            }
        }

        /// <summary>
        /// Initializes the information for the light path buttons that are displayed in the Zenlelio Micro ribbon.
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            LightPathButtonInformation.AdvancedModeVisibility = Visibility.Visible;
            LightPathButtonInformation.IsDisabledInSettingsEditor = true;
            LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.OwnButton;
            // Removing the handler before adding it keeps a single subscription, even if this
            // initialization runs more than once.
            LightPathButtonInformation.IconCreated -= LightPathButtonInformation_IconCreated;
            LightPathButtonInformation.IconCreated += LightPathButtonInformation_IconCreated;
            LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.DefiniteFocusControl";
            LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightDefiniteFocus");
        }

        /// <summary>
        /// Gets the popup headline.
        /// </summary>
        /// <returns></returns>
        protected override string GetPopupHeadline()
        {
            // Reuses the localized display name, so the popup headline matches the tooltip prefix.
            return DisplayName;
        }

        #endregion LightPathDeviceViewModel overridden

        #region Events

        private void LightPathButtonInformation_IconCreated(object sender, EventArgs e)
        {
            // Only the definite-focus icon type gets bindings. Any other created icon is ignored.
            if (!(sender is PathOfLightDefiniteFocus pathoflightdefinitefocus))
            {
                return;
            }

            // The icon's IsOn follows IsDefiniteFocusOn, and IsWorking follows
            // IsDefiniteFocusWorking. Both stay current because an ActualStatus change raises
            // notifications for these two properties.
            Binding binding = new Binding
            {
                Source = this,
                Path = new PropertyPath(nameof(IsDefiniteFocusOn))
            };
            pathoflightdefinitefocus.SetBinding(PathOfLightDefiniteFocus.IsOnProperty, binding);

            Binding binding2 = new Binding
            {
                Source = this,
                Path = new PropertyPath(nameof(IsDefiniteFocusWorking))
            };
            pathoflightdefinitefocus.SetBinding(PathOfLightDefiniteFocus.IsWorkingProperty, binding2);
        }

        #endregion Events

        #region Help methods

        /// <summary>
        /// Exactly one field ends true, chosen by the device's actual periodic state. No
        /// notification is raised here, so every caller raises both itself.
        /// </summary>
        private void SetDependencies()
        {
            if (Device.ActualIsStabilizingPeriodically)
            {
                isStabilizingPeriodicallyOnChecked = true;
                isStabilizingPeriodicallyOffChecked = false;
            }
            else
            {
                isStabilizingPeriodicallyOnChecked = false;
                isStabilizingPeriodicallyOffChecked = true;
            }
        }

        private void Apply()
        {
            // Nothing is sent while the device is disconnected. The requested value then stays
            // only on the device object.
            if (Device.IsConnected)
            {
                Device.Apply();
            }
        }

        #endregion Help methods
    }
}

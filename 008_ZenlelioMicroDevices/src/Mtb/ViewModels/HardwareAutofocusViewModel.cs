/*
 * Presents a hardware autofocus device to the light-path panel. Bindable properties read and write
 * the device's AutofocusParameters, and each write that changes a setting is pushed with
 * ApplyDevice. Groups of radio-style boolean properties each stand for one enum value, so a set on
 * any of them raises change notifications for the whole group. Device_PropertyChanged turns
 * device-side property names into this view model's own names, and a private Focus instance
 * supplies the focus position. Once the light-path icon has been created, it is bound to
 * IsHardwareAutofocusOn and IsHardwareAutofocusWorking.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    [DeviceViewModel("MTBAutoFocus")]
    public class HardwareAutofocusViewModel : LightPathDeviceViewModel
    {
        /// <summary>
        /// The field is static, so the localizer is asked once for this key, with the English text
        /// passed alongside it.
        /// </summary>
        private static readonly string DisplayName = Localizer.Instance.GetString("HardwareAutofocusViewModel_DisplayName", "Hardware Autofocus");
        /// <summary>
        /// Holds the mode last chosen through one of the three operation-mode setters before it is
        /// copied into the device parameters.
        /// </summary>
        AutofocusOperationMode _opMode;
        /// <summary>
        /// Each specimen-type getter refreshes it from the device, and each setter sets it before
        /// the write-through.
        /// </summary>
        AutofocusSpecimenType _specimenType;

        /// <summary>
        /// A Focus model owned by this view model; it only feeds FocusPosition and
        /// FocusActualPosition.
        /// </summary>
        private Focus focus;

        public HardwareAutofocusViewModel()
        {
            focus = new Focus();
            // The handler is attached before ConnectComplete, so Position and ActualPosition
            // notifications raised from then on reach FocusPropertyChanged.
            focus.PropertyChanged += new PropertyChangedEventHandler(FocusPropertyChanged);
            focus.ConnectComplete();
        }

        /// <summary>
        /// Narrows the base device to HardwareAutofocus. Most getters below dereference it, so a
        /// device must be assigned before they are read.
        /// </summary>
        public HardwareAutofocus Device
        {
            get
            {
                return (HardwareAutofocus)base.Device;
            }

            set
            {
                base.Device = value;
            }
        }

        public static string PeriodUnit
        {
            get
            {
                return "s";
            }
        }

        /// <summary>
        /// Shows the status enum name, for example Running. Device_PropertyChanged refreshes it
        /// when the device reports ActualStatus.
        /// </summary>
        public override string Header
        {
            get
            {
                return (ActualStatus).ToString();
            }
        }

        /// <summary>
        /// Appends a colon and the hardware-setting tooltip only when IsConnectedToHardwareSetting
        /// is true; otherwise the tooltip is just the display name.
        /// </summary>
        public override string ToolTip
        {
            get
            {
                return DisplayName + (IsConnectedToHardwareSetting ? ": " + ConnectedToHardwareSettingToolTip : string.Empty);
            }
        }

        public double Period
        {
            get
            {
                return Device.AutofocusParameters.Period;
            }

            // Writes and applies only when the value differs, so a binding echoing the same value
            // does not call ApplyDevice again.
            set
            {
                if (Device.AutofocusParameters.Period != value)
                {
                    Device.AutofocusParameters.Period = value;
                    ApplyDevice();
                }
            }
        }

        public double ActualPeriod
        {
            get
            {
                return Device.AutofocusParameters.Period;
            }
        }

        public AutofocusStatus ActualStatus
        {
            get
            {
                return Device.ActualStatus;
            }
        }

        public int ActualSignalQuality
        {
            get
            {
                return (int)Device.ActualSignalQuality;
            }
        }
        /// <summary>
        /// Builds the text from the device status. Finished becomes Success plus the signal
        /// quality: with quality 87 the text is Success / Signalquality = 87. The other listed
        /// states show their enum name, and any unlisted value keeps the Standby default. Each read
        /// also raises a notification for ActualSignalQuality, so a view bound to both refreshes
        /// the number whenever this text is fetched.
        /// </summary>
        public string ActualStatusAndSignalQuality
        {
            get
            {
                var strBuilder = "Standby";
                switch (Device.ActualStatus)
                {
                    case AutofocusStatus.Disabled:
                        strBuilder = AutofocusStatus.Disabled.ToString();
                        break;
                    case AutofocusStatus.Standby:
                        strBuilder = AutofocusStatus.Standby.ToString();
                        break;
                    case AutofocusStatus.Finished:
                        strBuilder = "Success / Signalquality = " + Device.ActualSignalQuality.ToString();
                        break;
                    case AutofocusStatus.Failed:
                        strBuilder = AutofocusStatus.Failed.ToString();
                        break;
                    case AutofocusStatus.Running:
                        strBuilder = AutofocusStatus.Running.ToString();
                        break;
                    default:
                        break;
                }

                OnPropertyChanged("ActualSignalQuality");
                return strBuilder;
            }
        }

        /// <summary>
        /// This property and the Off property form a radio pair over ActualIsPeriodicallyRunning.
        /// A false value is ignored: a true set while periodic autofocus is off starts it, and a
        /// set while it runs does nothing. The checked state then follows when the device reports
        /// ActualIsPeriodicallyRunning.
        /// </summary>
        public bool IsAutofocusingPeriodicallyOnChecked
        {
            get
            {
                return Device.ActualIsPeriodicallyRunning;
            }
            set
            {
                if (value && !IsAutofocusingPeriodicallyOnChecked)
                {
                    Device.StartAutofocusPeriodically();
                }
            }
        }

        /// <summary>
        /// Mirror of the On property: a true set while periodic autofocus runs stops it, and a set
        /// while it is off does nothing.
        /// </summary>
        public bool IsAutofocusingPeriodicallyOffChecked
        {
            get
            {
                return !(Device.ActualIsPeriodicallyRunning);
            }
            set
            {
                if (value && !IsAutofocusingPeriodicallyOffChecked)
                {
                    Device.StopAutofocusPeriodically();
                }
            }
        }

        /// <summary>
        /// Each of the three mode properties maps one AutofocusOperationMode to a bool; the getter
        /// is true only when the device's parameter equals that mode.
        /// </summary>
        public bool IsAutofocusOperationModeExactChecked
        {
            get
            {
                var operationMode = Device.AutofocusParameters.OperationMode;
                if (operationMode != AutofocusOperationMode.Exact)
                {
                    return false;
                }

                return true;
            }

            // A false value is ignored. A true set selects Exact, applies it, and notifies all
            // three mode properties so the other radio buttons update.
            set
            {
                if (!value)
                {
                    return;
                }

                _opMode = AutofocusOperationMode.Exact;
                Device.AutofocusParameters.OperationMode = _opMode;
                ApplyDevice();

                OnPropertyChanged("IsAutofocusOperationModeExactChecked");
                OnPropertyChanged("IsAutofocusOperationModeBalancedChecked");
                OnPropertyChanged("IsAutofocusOperationModeFastChecked");
            }
        }

        public bool IsAutofocusOperationModeBalancedChecked
        {
            get
            {
                var operationMode = Device.AutofocusParameters.OperationMode;
                if (operationMode != AutofocusOperationMode.Balanced)
                {
                    return false;
                }

                return true;
            }

            set
            {
                if (!value)
                {
                    return;
                }

                _opMode = AutofocusOperationMode.Balanced;
                Device.AutofocusParameters.OperationMode = _opMode;
                ApplyDevice();

                OnPropertyChanged("IsAutofocusOperationModeExactChecked");
                OnPropertyChanged("IsAutofocusOperationModeBalancedChecked");
                OnPropertyChanged("IsAutofocusOperationModeFastChecked");
            }
        }

        public bool IsAutofocusOperationModeFastChecked
        {
            get
            {
                var operationMode = Device.AutofocusParameters.OperationMode;
                if (operationMode != AutofocusOperationMode.Fast)
                {
                    return false;
                }

                return true;
            }

            set
            {
                if (!value)
                {
                    return;
                }

                _opMode = AutofocusOperationMode.Fast;
                Device.AutofocusParameters.OperationMode = _opMode;
                ApplyDevice();

                OnPropertyChanged("IsAutofocusOperationModeExactChecked");
                OnPropertyChanged("IsAutofocusOperationModeBalancedChecked");
                OnPropertyChanged("IsAutofocusOperationModeFastChecked");
            }
        }

        /// <summary>
        /// The specimen-type properties follow the operation-mode pattern: the getter compares the
        /// device's SpecimenType with one value, and a true set writes that value, applies it and
        /// notifies all three.
        /// </summary>
        public bool IsSpecimenTypeReflectiveChecked
        {
            get
            {
                _specimenType = Device.AutofocusParameters.SpecimenType;
                if (_specimenType != AutofocusSpecimenType.Reflective)
                {
                    return false;
                }

                return true;
            }

            set
            {
                if (!value)
                {
                    return;
                }

                _specimenType = AutofocusSpecimenType.Reflective;
                Device.AutofocusParameters.SpecimenType = _specimenType;
                ApplyDevice();

                OnPropertyChanged("IsSpecimenTypeReflectiveChecked");
                OnPropertyChanged("IsSpecimenTypeSemiReflectiveChecked");
                OnPropertyChanged("IsSpecimenTypeDiffuseChecked");
            }
        }

        public bool IsSpecimenTypeSemiReflectiveChecked
        {
            get
            {
                _specimenType = Device.AutofocusParameters.SpecimenType;
                if (_specimenType != AutofocusSpecimenType.SemiReflective)
                {
                    return false;
                }

                return true;
            }

            set
            {
                if (!value)
                {
                    return;
                }

                _specimenType = AutofocusSpecimenType.SemiReflective;
                Device.AutofocusParameters.SpecimenType = _specimenType;
                ApplyDevice();

                OnPropertyChanged("IsSpecimenTypeReflectiveChecked");
                OnPropertyChanged("IsSpecimenTypeSemiReflectiveChecked");
                OnPropertyChanged("IsSpecimenTypeDiffuseChecked");
            }
        }

        public bool IsSpecimenTypeDiffuseChecked
        {
            get
            {
                _specimenType = Device.AutofocusParameters.SpecimenType;
                if (_specimenType != AutofocusSpecimenType.Diffuse)
                {
                    return false;
                }

                return true;
            }

            set
            {
                if (!value)
                {
                    return;
                }

                _specimenType = AutofocusSpecimenType.Diffuse;
                Device.AutofocusParameters.SpecimenType = _specimenType;
                ApplyDevice();

                OnPropertyChanged("IsSpecimenTypeReflectiveChecked");
                OnPropertyChanged("IsSpecimenTypeSemiReflectiveChecked");
                OnPropertyChanged("IsSpecimenTypeDiffuseChecked");
            }
        }
        public bool ActualIsInitialized
        {
            get
            {
                return Device.IsAlive;
            }
        }

        /// <summary>
        /// Standby and Running count as on; any other status, such as Disabled, Finished or Failed,
        /// counts as off. This value drives the icon's IsOn binding.
        /// </summary>
        public bool IsHardwareAutofocusOn
        {
            get
            {
                return ActualStatus == AutofocusStatus.Standby || ActualStatus == AutofocusStatus.Running;
            }
        }

        /// <summary>
        /// Only Running counts as working; this value drives the icon's IsWorking binding.
        /// </summary>
        public bool IsHardwareAutofocusWorking
        {
            get
            {
                return ActualStatus == AutofocusStatus.Running;
            }
        }

        /// <summary>
        /// These methods command the device directly and, unlike the property setters, do not go
        /// through ApplyDevice.
        /// </summary>
        public void StartAutofocusingNow()
        {
            Device.StartAutofocus();
        }

        public void StopAutofocusingNow()
        {
            Device.StopAutofocus();
        }

        public void StartAutofocusPeriodically()
        {
            Device.StartAutofocusPeriodically();
        }

        public void StopAutofocusPeriodically()
        {
            Device.StopAutofocusPeriodically();
        }

        public void SetZPositionAsAutofocusPosition()
        {
        }

        /// <summary>
        /// Target and actual position come from the private Focus model; FocusPropertyChanged
        /// raises their notifications.
        /// </summary>
        public double FocusPosition
        {
            get
            {
                return focus.Position;
            }
        }

        public double FocusActualPosition
        {
            get
            {
                return focus.ActualPosition;
            }
        }

        /// <summary>
        /// Each read returns a new list of thirteen angles, from -90 to 90 in steps of 15.
        /// </summary>
        public List<int> MountingAngles
        {
            get
            {
                return new List<int>() { -90, -75, -60, -45, -30, -15, 0, 15, 30, 45, 60, 75, 90 };
            }
        }

        /// <summary>
        /// The device stores the angle as a double, and the getter casts it to int, which truncates
        /// toward zero, so 44.9 reads as 44.
        /// </summary>
        public int MountingAngle
        {
            get
            {
                return (int)Device.AutofocusParameters.MountingAngle;
            }
            set
            {
                // The int is widened to double to match the device's type. An unchanged angle
                // skips the write and ApplyDevice.
                var xValue = (double)value;
                if (Device.AutofocusParameters.MountingAngle != xValue)
                {
                    Device.AutofocusParameters.MountingAngle = xValue;
                    ApplyDevice();
                }
            }
        }

        /// <summary>
        /// Base handling runs first. With no device there is nothing to read; otherwise the
        /// periodic pair and Header are refreshed for the new device.
        /// </summary>
        protected override void OnDeviceChanged()
        {
            base.OnDeviceChanged();

            if (Device == null)
            {
                return;
            }


            OnPropertyChanged("IsAutofocusingPeriodicallyOnChecked");
            OnPropertyChanged("IsAutofocusingPeriodicallyOffChecked");
            OnPropertyChanged("Header");
        }

        /// <summary>
        /// Translates device property names into this view model's notifications. ActualStatus
        /// refreshes every status-derived property, and ActualAutofocusStatus refreshes
        /// ActualStatus itself. The parameter echoes for mounting angle, operation mode and
        /// specimen type refresh their bound controls. Cases that only break, and any unlisted
        /// name, cause nothing beyond the base handling.
        /// </summary>
        protected override void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.Device_PropertyChanged(sender, e);

            switch (e.PropertyName)
            {
                case "IsAlive":
                case "ActualIsInitialized":
                case "ActualPosition":
                    break;

                case "ActualStatus":
                    OnPropertyChanged("Header");
                    OnPropertyChanged("IsHardwareAutofocusOn");
                    OnPropertyChanged("IsHardwareAutofocusWorking");
                    OnPropertyChanged("ActualStatusAndSignalQuality");
                    break;

                case "ActualAutofocusStatus":
                    OnPropertyChanged("ActualStatus");
                    break;

                case "ActualAutofocusSignalQuality":
                    OnPropertyChanged("ActualStatusAndSignalQuality");
                    break;

                case "ActualAutofocusResult":
                case "ActualPeriod":
                    break;

                case "ActualAutofocusMountingAngle":
                    OnPropertyChanged("MountingAngle");
                    break;

                case "ActualAutofocusOperationMode":
                    OnPropertyChanged("IsAutofocusOperationModeExactChecked");
                    OnPropertyChanged("IsAutofocusOperationModeBalancedChecked");
                    OnPropertyChanged("IsAutofocusOperationModeFastChecked");
                    break;

                case "AutofocusSpecimenType":
                case "ActualAutofocusSpecimenType":
                    OnPropertyChanged("IsSpecimenTypeReflectiveChecked");
                    OnPropertyChanged("IsSpecimenTypeSemiReflectiveChecked");
                    OnPropertyChanged("IsSpecimenTypeDiffuseChecked");
                    break;

                case "ActualIsPeriodicallyRunning":
                case "ActualIsStabilizingPeriodically":
                    OnPropertyChanged("IsAutofocusingPeriodicallyOnChecked");
                    OnPropertyChanged("IsAutofocusingPeriodicallyOffChecked");
                    break;

                case "ActualIsRunning":
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Forwards only Position and ActualPosition from the private Focus model, compared
        /// ordinally, under this view model's property names.
        /// </summary>
        private void FocusPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Position", StringComparison.Ordinal))
            {
                OnPropertyChanged("FocusPosition");
            }
            else if (e.PropertyName.Equals("ActualPosition", StringComparison.Ordinal))
            {
                OnPropertyChanged("FocusActualPosition");
            }
        }

        /// <summary>
        /// Adapts the light path button information and overrides the control source.
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            // The button shows the advanced mode and is disabled in the settings editor.
            LightPathButtonInformation.AdvancedModeVisibility = Visibility.Visible;
            LightPathButtonInformation.IsDisabledInSettingsEditor = true;
            LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.IsStateChangedAlwaysOnClick;
            // Detaching before attaching leaves a single IconCreated handler when initialization
            // runs more than once, so the icon is not bound twice.
            LightPathButtonInformation.IconCreated -= LightPathButtonInformation_IconCreated;
            LightPathButtonInformation.IconCreated += LightPathButtonInformation_IconCreated;

            // Set behavioral information on control button control
            LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.HardwareAutofocusControl";
            // The icon source uses the same assembly name, semicolon, type name form as
            // ControlSource.
            LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightDefiniteFocus");
        }

        /// <summary>
        /// The popup shows the same localized name as the tooltip.
        /// </summary>
        protected override string GetPopupHeadline()
        {
            return DisplayName;
        }

        /// <summary>
        /// Binds the created icon's IsOn and IsWorking dependency properties to this instance, so
        /// the icon follows the autofocus status without further code. Any sender that is not this
        /// icon type is ignored.
        /// </summary>
        private void LightPathButtonInformation_IconCreated(object sender, EventArgs e)
        {
            Resources.Icons.PathOfLightDefiniteFocus xIcon = sender as Resources.Icons.PathOfLightDefiniteFocus;
            if (xIcon == null)
            {
                return;
            }

            Binding isOnBinding = new Binding();
            isOnBinding.Source = this;
            isOnBinding.Path = new PropertyPath("IsHardwareAutofocusOn");
            xIcon.SetBinding(Resources.Icons.PathOfLightDefiniteFocus.IsOnProperty, isOnBinding);

            Binding isWorkingBinding = new Binding();
            isWorkingBinding.Source = this;
            isWorkingBinding.Path = new PropertyPath("IsHardwareAutofocusWorking");
            xIcon.SetBinding(Resources.Icons.PathOfLightDefiniteFocus.IsWorkingProperty, isWorkingBinding);
        }

        #region BaseClass

        private void Apply()
        {
            if (Device.IsConnected)
            {
                Device.Apply();
            }
        }
        #endregion
    }
}

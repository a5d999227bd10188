/*
 * Common view model of a device on the light path. It holds the device and follows it: setting
 * Device moves the PropertyChanged subscription from the old device to the new one, then runs
 * OnDeviceChanged, which (re)builds the light path button information through
 * InitializeLightPathButtonInformation and raises the change of every property. Device property
 * changes arrive in Device_PropertyChanged, which passes Header and ToolTip on. Setters of the
 * derived view models write the device's target values and call ApplyDevice: at once, or with
 * delayedApplies after DeviceApplyTimerInterval milliseconds without a further call, so that a
 * slider applies only the value where it rests.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using System.Windows;

namespace Zenlelio.Micro.Devices.ViewModels
{
    /// <summary>
    /// Base class of the device view models (one per device type, found by its DeviceViewModel
    /// attribute).
    /// </summary>
    public class DeviceViewModelBase : INotifyPropertyChanged, IDisposable
    {
        private Device device;

        private string displayName;

        private bool isWarningShown;

        private bool isActivationForced;

        private LightPathButtonInformation lightPathButtonInformation = new LightPathButtonInformation();

        private readonly object applyLock = new object();

        private Timer applyTimer;

        private readonly Dictionary<string, ParametersSubset> subsettableParameters = new Dictionary<string, ParametersSubset>();

        private Visibility subsettableParametersVisibility = Visibility.Collapsed;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The device that the view model shows and sets.
        /// </summary>
        public Device Device
        {
            get
            {
                return this.device;
            }

            set
            {
                if (ReferenceEquals(this.device, value))
                {
                    return;
                }

                if (this.device != null)
                {
                    this.device.PropertyChanged -= this.Device_PropertyChanged;
                }

                this.device = value;

                if (this.device != null)
                {
                    this.device.PropertyChanged += this.Device_PropertyChanged;
                }

                this.OnDeviceChanged();
                this.OnPropertyChanged("Device");
            }
        }

        /// <summary>
        /// Name of the device as the user sees it; the device's name while none is set.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (this.displayName == null && this.device != null)
                {
                    return this.device.Name;
                }

                return this.displayName;
            }

            set
            {
                this.displayName = value;
                this.OnPropertyChanged("DisplayName");
            }
        }

        /// <summary>
        /// Text of the light path button.
        /// </summary>
        public virtual string Header
        {
            get { return this.DisplayName; }
        }

        /// <summary>
        /// Tooltip of the light path button.
        /// </summary>
        public virtual string ToolTip
        {
            get { return this.Header; }
        }

        /// <summary>
        /// How the device's light path button looks and behaves.
        /// </summary>
        public LightPathButtonInformation LightPathButtonInformation
        {
            get
            {
                return this.lightPathButtonInformation;
            }

            set
            {
                this.lightPathButtonInformation = value;
                this.OnPropertyChanged("LightPathButtonInformation");
            }
        }

        /// <summary>
        /// Whether the device's button shows its warning mark.
        /// </summary>
        public bool IsWarningShown
        {
            get
            {
                return this.isWarningShown;
            }

            set
            {
                this.isWarningShown = value;
                this.OnPropertyChanged("IsWarningShown");
            }
        }

        /// <summary>
        /// Whether the device takes part in the hardware settings (the light path button's check
        /// box); false without a device.
        /// </summary>
        public bool IsActivated
        {
            get
            {
                return this.device != null && this.device.IsActivated;
            }

            set
            {
                if (this.device != null && this.device.IsActivated != value)
                {
                    this.device.IsActivated = value;
                    this.OnPropertyChanged("IsActivated");
                }
            }
        }

        /// <summary>
        /// Set while another device (a selected direct device) requires this one to be activated; the
        /// light path button then locks its check box.
        /// </summary>
        public bool IsActivationForced
        {
            get
            {
                return this.isActivationForced;
            }

            set
            {
                if (this.isActivationForced != value)
                {
                    this.isActivationForced = value;
                    this.OnPropertyChanged("IsActivationForced");
                }
            }
        }

        /// <summary>
        /// True while the device is connected and its configuration says it is there; the device's
        /// controls are enabled only then.
        /// </summary>
        public bool IsAlive
        {
            get
            {
                return this.device != null && this.device.IsAlive;
            }
        }

        /// <summary>
        /// True when the device belongs to a hardware setting rather than to the microscope
        /// itself (a setting being edited, not the stand).
        /// </summary>
        public bool IsConnectedToHardwareSetting
        {
            get
            {
                return this.device != null && this.device.DeviceManagerObject != null && !(this.device.DeviceManagerObject is Microscope);
            }
        }

        /// <summary>
        /// Tooltip suffix of a device that belongs to a hardware setting.
        /// </summary>
        public string ConnectedToHardwareSettingToolTip
        {
            get { return "Hardware setting"; }
        }

        /// <summary>
        /// The parameter subsets that can be switched on and off one by one, by name (filled by
        /// the subsettable device view models).
        /// </summary>
        public Dictionary<string, ParametersSubset> SubsettableParameters
        {
            get { return this.subsettableParameters; }
        }

        /// <summary>
        /// Whether the panel of the parameter subsets is shown.
        /// </summary>
        public Visibility SubsettableParametersVisibility
        {
            get
            {
                return this.subsettableParametersVisibility;
            }

            set
            {
                this.subsettableParametersVisibility = value;
                this.OnPropertyChanged("SubsettableParametersVisibility");
            }
        }

        /// <summary>
        /// Milliseconds that a delayed apply waits for further changes before it applies.
        /// </summary>
        public virtual int DeviceApplyTimerInterval
        {
            get { return 500; }
        }

        /// <summary>
        /// Called with all view models of the light path once they exist, so that a view model
        /// can find the ones it depends on.
        /// </summary>
        public virtual void PerformDependentViewModelsAction(ObservableCollection<DeviceViewModelBase> viewModels)
        {
        }

        /// <summary>
        /// Click on a light path button that opens no popup.
        /// </summary>
        public virtual void DoCustomNonPopupLogic()
        {
        }

        /// <summary>
        /// Any click on the device's light path button.
        /// </summary>
        public virtual void LightPathButtonClicked()
        {
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// True once the device's settings were changed through this view model.
        /// </summary>
        public bool IsModified { get; private set; }

        /// <summary>
        /// Marks the view model as modified, so the dialog or setting holding it is not dropped unsaved.
        /// </summary>
        protected void SetModified()
        {
            this.IsModified = true;
            this.OnPropertyChanged("IsModified");
        }

        /// <summary>
        /// Hands the device's target values to the hardware: at once, or (delayedApplies) once
        /// DeviceApplyTimerInterval has passed without another call.
        /// </summary>
        protected void ApplyDevice(bool delayedApplies = false)
        {
            if (!delayedApplies)
            {
                this.StopApplyTimer();
                this.ApplyDeviceNow();
                return;
            }

            lock (this.applyLock)
            {
                if (this.applyTimer == null)
                {
                    this.applyTimer = new Timer(state => this.ApplyDeviceNow());
                }

                this.applyTimer.Change(this.DeviceApplyTimerInterval, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Sets up LightPathButtonInformation for the device; called whenever the device changes.
        /// </summary>
        protected virtual void InitializeLightPathButtonInformation()
        {
            this.LightPathButtonInformation.PopupHeadline = this.GetPopupHeadline();
        }

        /// <summary>
        /// Headline of the device's popup.
        /// </summary>
        protected virtual string GetPopupHeadline()
        {
            return this.DisplayName;
        }

        /// <summary>
        /// Called after another device has been set.
        /// </summary>
        protected virtual void OnDeviceChanged()
        {
            if (this.device != null)
            {
                this.InitializeLightPathButtonInformation();
            }

            this.RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// A property of the device has changed.
        /// </summary>
        protected virtual void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.OnPropertyChanged("Header");
            this.OnPropertyChanged("ToolTip");
            if (e.PropertyName == "IsConnected" || e.PropertyName == "Configuration" || string.IsNullOrEmpty(e.PropertyName))
            {
                this.OnPropertyChanged("IsAlive");
            }
        }

        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Raises a property change that carries the object it came from, so that listeners can
        /// tell a change passed on from a sub view model from one of this view model.
        /// </summary>
        protected void OnRoutedPropertyChanged(string propertyName, object originalSource)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new RoutedPropertyChangedEventArgs(propertyName, originalSource));
            }
        }

        /// <summary>
        /// Tells the bindings that every property may have changed.
        /// </summary>
        public void RaiseAllPropertiesChanged()
        {
            this.OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Passes the property changes of another object (a view model this one depends on) to
        /// OnObservedObjectPropertyChanged until StopListening.
        /// </summary>
        protected void StartListening(object source)
        {
            INotifyPropertyChanged observed = source as INotifyPropertyChanged;
            if (observed != null)
            {
                observed.PropertyChanged -= this.ObservedObject_PropertyChanged;
                observed.PropertyChanged += this.ObservedObject_PropertyChanged;
            }
        }

        protected void StopListening(object source)
        {
            INotifyPropertyChanged observed = source as INotifyPropertyChanged;
            if (observed != null)
            {
                observed.PropertyChanged -= this.ObservedObject_PropertyChanged;
            }
        }

        /// <summary>
        /// A property of an object given to StartListening has changed.
        /// </summary>
        protected virtual void OnObservedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.StopApplyTimer();
                if (this.device != null)
                {
                    this.device.PropertyChanged -= this.Device_PropertyChanged;
                }
            }
        }

        private void ObservedObject_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.OnObservedObjectPropertyChanged(sender, e);
        }

        private void ApplyDeviceNow()
        {
            Device target = this.device;
            if (target != null)
            {
                target.Apply();
            }
        }

        private void StopApplyTimer()
        {
            lock (this.applyLock)
            {
                if (this.applyTimer != null)
                {
                    this.applyTimer.Dispose();
                    this.applyTimer = null;
                }
            }
        }
    }
}

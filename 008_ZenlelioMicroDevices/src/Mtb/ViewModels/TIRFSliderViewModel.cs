/*
 * Presents a TIRF slider device to the light-path UI. Setters write target values to the device
 * and trigger an apply: angle, offset, angle section and refractive indices. The Actual* getters
 * read back what the hardware reports. Device change notifications are turned into notifications
 * for derived view properties such as Header, the three section flags and the not-calibrated
 * warning. The class also keeps a list of stored TIRF offset calibrations. It refreshes that list
 * on construction, on button click, after a finished calibration wizard and after a deletion. From
 * construction until Dispose it listens to the device manager's initialization event.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Data;

using Zenlelio.Micro;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    // View model for the TIRF slider
    [DeviceViewModel("MTBTIRFAngle")]
    public class TIRFSliderViewModel : LightPathDeviceViewModel
    {
        /// <summary>
        /// The single list instance bound by the view. FillAvailableCalibrations clears and refills
        /// it in place instead of replacing it, so bindings to this instance keep working.
        /// </summary>
        private ObservableCollection<TIRFOffsetCalibration> availableCalibrations = new ObservableCollection<TIRFOffsetCalibration>();
        /// <summary>
        /// Holds a running go-to-TIRF function. It is non-null from the start of an execution until
        /// its Completed event. The Goto methods use it to decide between starting a new function
        /// and cancelling the running one.
        /// </summary>
        private HardwareFunction gotoTIRFOnLeftSide;
        private HardwareFunction gotoTIRFOnRightSide;
        /// <summary>
        /// Created on the first read of StartOffsetCalibrationCommand and reused afterwards.
        /// </summary>
        private ICommand startOffsetCalibrationCommand;

        /// <summary>
        /// Cached copy of the device manager's initialization state.
        /// UpdateLaserFlagInTIRFOffsetCalibrationDocument reads it, and the initialization event
        /// handler refreshes it.
        /// </summary>
        bool isMicroscopeInitialized = false;

        /// <summary>
        /// Constructor of the class <see cref='TIRFSliderViewModel'/>.
        /// </summary>
        public TIRFSliderViewModel()
        {
            // The cached state must be set before the laser flag is updated, because that method
            // checks this field rather than asking the device manager.
            isMicroscopeInitialized = DeviceManager.Instance.IsMicroscopeInitialized;
            UpdateLaserFlagInTIRFOffsetCalibrationDocument();

            // Detached again in Dispose. While subscribed, the device manager singleton holds a
            // reference to this instance and keeps calling it.
            DeviceManager.Instance.MicroscopeInitializationStateChanged += this.DeviceManagerMicroscopeInitializationStateChanged;

            // Watches this instance's own notifications so the warning is recomputed when the base
            // class reports a change of IsConnectedToHardwareSetting.
            this.PropertyChanged += TIRFSliderViewModel_PropertyChanged;
            FillAvailableCalibrations();
        }

        // Gets or sets the associated <see cref='TIRFSlider'/> device.
        public new TIRFSlider Device
        {
            get { return (TIRFSlider)base.Device; }
            set { base.Device = value; }
        }

        /// <summary>
        /// Gets the TIRF slider configuration
        /// </summary>
        public TIRFSliderConfiguration Configuration
        {
            get
            {
                return Device.Configuration;
            }
        }

        // <see cref="DeviceViewModel.DeviceApplyTimerInterval"/>.
        public override int DeviceApplyTimerInterval { get { return 150; } }

        /// <summary>Gets the header text</summary>
        public override string Header
        {
            get
            {
                // Formats the reported angle, not the target, with two decimals; for example 63.5
                // becomes "63.50 °". Device_PropertyChanged re-raises it whenever the device
                // reports ActualTIRFAngle.
                return string.Format("{0:F2} °", Device.ActualTIRFAngle);
            }
        }


        /// <summary>Gets the tooltip text for the light path button</summary>
        public override string ToolTip
        {
            get
            {
                // While connected to a hardware setting no tooltip text is given. Otherwise the
                // text follows the calibration state the device reports.
                if (IsConnectedToHardwareSetting)
                {
                    return string.Empty;
                }

                if (this.Device.ActualIsTIRFAngleCalibrated)
                {
                    return Localizer.Instance.GetGroupedString("TIRFControl", "TIRFSliderToolTipCalibrated", "TIRF Slider (calibrated)");
                }
                else
                {
                    return Localizer.Instance.GetGroupedString("TIRFControl", "TIRFSliderToolTipNotCalibrated", "TIRF Slider (not calibrated)");
                }
            }
        }

        /// <summary>
        /// Gets or sets the destination position of the tirf slider in degree.
        /// </summary>
        public double TIRFAngle
        {
            get
            {
                return this.Device.TIRFAngle;
            }

            set
            {
                // The exact comparison skips the apply when a binding writes back the value the
                // device already holds.
                if (this.Device.TIRFAngle != value)
                {
                    this.Device.TIRFAngle = value;
                    // Only the angle passes delayedApplies true, which hands the apply to the base
                    // class's delayed path whose interval is the DeviceApplyTimerInterval override
                    // above. Every other setter here passes false.
                    this.ApplyDevice(delayedApplies: true);
                }
            }
        }

        /// <summary>
        /// Gets the actual position of the tirf slider in degree.
        /// </summary>
        public Double ActualTIRFAngle
        {
            get
            {
                return this.Device.ActualTIRFAngle;
            }
        }

        /// <summary>
        /// Gets or sets the destination position of the tirf offset in degree.
        /// </summary>
        public double TIRFAngleOffset
        {
            get
            {
                return this.Device.TIRFAngleOffset;
            }

            set
            {
                if (this.Device.TIRFAngleOffset != value)
                {
                    this.Device.TIRFAngleOffset = value;
                    this.ApplyDevice(delayedApplies: false);
                }
            }
        }

        /// <summary>
        /// Gets the actual position of the tirf offset in degree.
        /// </summary>
        public Double ActualTIRFAngleOffset
        {
            get
            {
                return this.Device.ActualTIRFAngleOffset;
            }
        }

        /// <summary>
        /// Gets or sets the destination angle section
        /// </summary>
        public AngleSection TIRFAngleSection
        {
            get
            {
                return this.Device.TIRFAngleSection;
            }

            set
            {
                if (this.Device.TIRFAngleSection != value)
                {
                    this.Device.TIRFAngleSection = value;
                    this.ApplyDevice(delayedApplies: false);                    
                }
            }
        }

        /// <summary>
        /// Gets the actual angle section
        /// </summary>
        public AngleSection ActualTIRFAngleSection
        {
            get
            {
                return this.Device.ActualTIRFAngleSection;
            }
        }

        public bool IsLeftAngleSection
        {
            get
            {
                // Compares the reported section, not the target, so the flag changes only after
                // the device reports ActualTIRFAngleSection. Device_PropertyChanged then raises
                // all three section flags together.
                if (this.ActualTIRFAngleSection.Equals(AngleSection.TIRFAngleSectionLeft))
                {
                    return true;
                }

                return false;
            }

            set
            {
                // Writes the target section and applies at once, without the equality check that
                // TIRFAngleSection uses.
                this.Device.TIRFAngleSection = AngleSection.TIRFAngleSectionLeft;
                this.ApplyDevice(delayedApplies: false);
            }
        }
                
        public bool IsEPISection
        {
            get
            {
                if (this.ActualTIRFAngleSection.Equals(AngleSection.TIRFAngleSectionEPI))
                {
                    return true;
                }

                return false;
            }

            set
            {                
                this.Device.TIRFAngleSection = AngleSection.TIRFAngleSectionEPI;          
                this.ApplyDevice(delayedApplies: false);
            }
        }

        public bool IsRightAngleSection
        {
            get
            {
                if (this.ActualTIRFAngleSection.Equals(AngleSection.TIRFAngleSectionRight))
                {
                    return true;
                }

                return false;
            }

            set
            {
                this.Device.TIRFAngleSection = AngleSection.TIRFAngleSectionRight;
                this.ApplyDevice(delayedApplies: false);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the TIRF angle is calibrated.
        /// </summary>
        public bool ActualIsTIRFAngleCalibrated
        {
            get
            {
                return this.Device.ActualIsTIRFAngleCalibrated;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the default refractive index is used or not.
        /// </summary>
        public bool IsDefaultRefractiveIndex
        {
            get
            {
                return this.Device.IsDefaultRefractiveIndex;
            }

            set
            {
                if (this.Device.IsDefaultRefractiveIndex != value)
                {
                    this.Device.IsDefaultRefractiveIndex = value;
                    this.ApplyDevice(delayedApplies: false);
                }
            }
        }
                
        /// <summary>
        /// Gets a value indicating whether the default refractive index is actually used.
        /// </summary>
        public bool ActualIsDefaultRefractiveIndex
        {
            get
            {
                return this.Device.ActualIsDefaultRefractiveIndex;
            }
        }

        /// <summary>
        /// Gets or sets the destination refractive index.
        /// </summary>
        public double RefractiveIndex
        {
            get
            {
                return this.Device.RefractiveIndex;
            }

            set
            {
                if (this.Device.RefractiveIndex != value)
                {
                    this.Device.RefractiveIndex = value;
                    this.ApplyDevice(delayedApplies: false);
                }
            }
        }

        /// <summary>
        /// Gets the actual refractive index.
        /// </summary>
        public double ActualRefractiveIndex
        {
            get
            {
                return this.Device.ActualRefractiveIndex;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the default glass refractive index is used or not.
        /// </summary>
        public bool IsDefaultGlassRefractiveIndex
        {
            get
            {
                return this.Device.IsDefaultGlassRefractiveIndex;
            }

            set
            {
                if (this.Device.IsDefaultGlassRefractiveIndex != value)
                {
                    this.Device.IsDefaultGlassRefractiveIndex = value;
                    this.ApplyDevice(delayedApplies: false);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the default glass refractive index is actually used.
        /// </summary>
        public bool ActualIsDefaultGlassRefractiveIndex
        {
            get
            {
                return this.Device.ActualIsDefaultGlassRefractiveIndex;
            }
        }

        /// <summary>
        /// Gets or sets the destination glass refractive index.
        /// </summary>
        public double GlassRefractiveIndex
        {
            get
            {
                return this.Device.GlassRefractiveIndex;
            }

            set
            {
                if (this.Device.GlassRefractiveIndex != value)
                {
                    this.Device.GlassRefractiveIndex = value;
                    this.ApplyDevice(delayedApplies: false);
                }
            }
        }

        /// <summary>
        /// Gets the actual glass refractive index.
        /// </summary>
        public double ActualGlassRefractiveIndex
        {
            get
            {
                return this.Device.ActualGlassRefractiveIndex;
            }
        }

        /// <summary>
        /// Gets the actual penetration depths
        /// </summary>
        public double ActualPenetrationDepth
        {
            get
            {
                return this.Device.ActualPenetrationDepth;
            }
        }

        /// <summary>
        /// Gets a collection with all available tirf calibrations.
        /// </summary>
        public ObservableCollection<TIRFOffsetCalibration> AvailableCalibrations
        {
            get { return availableCalibrations; }
        }

        /// <summary>Gets a value indicating if the microscope is initialized</summary>
        public bool IsMicroscopeInitialized
        {
            get
            {
                return isMicroscopeInitialized;
            }

            private set
            {
                if (isMicroscopeInitialized != value)
                {
                    isMicroscopeInitialized = value;
                    OnPropertyChanged("IsMicroscopeInitialized");
                }
            }
        }

        /// <summary>Gets a command for starting the offset calibration</summary>
        public ICommand StartOffsetCalibrationCommand
        {
            get
            {
                if (startOffsetCalibrationCommand == null)
                {
                    // The parameter passed to the command is not used.
                    startOffsetCalibrationCommand = new RelayCommand((c) => StartOffsetCalibration());
                }
                return startOffsetCalibrationCommand;
            }
        }

        /// <summary>
        /// Goes to TIRF on the left angle section (starts a "go to left angle section" command as function).
        /// </summary>
        public void GotoTIRFOnLeftSide()
        {
            // Acts as a toggle. The first call creates the function and starts it asynchronously;
            // a call while it is still running cancels it instead.
            if (this.gotoTIRFOnLeftSide == null)
            {
                this.gotoTIRFOnLeftSide = this.Device.GotoTIRFOnLeftSide();
                // The handler is attached before ExecuteAsync, so a completion raised right away
                // still clears the field.
                this.gotoTIRFOnLeftSide.Completed += gotoTIRFOnLeftSide_Completed;
                this.gotoTIRFOnLeftSide.ExecuteAsync();
            }
            else
            {
                this.gotoTIRFOnLeftSide.Cancel();
            }
        }

        public void GotoTIRFOnRightSide()
        {
            if (this.gotoTIRFOnRightSide == null)
            {
                // Same toggle as the left side, with its own field so each side is tracked on its
                // own.
                this.gotoTIRFOnRightSide = this.Device.GotoTIRFOnRightSide();
                this.gotoTIRFOnRightSide.Completed += gotoTIRFOnRightSide_Completed;
                this.gotoTIRFOnRightSide.ExecuteAsync();
            }
            else
            {
                this.gotoTIRFOnRightSide.Cancel();
            }
        }

        void gotoTIRFOnLeftSide_Completed(object sender, FunctionCompletedEventArgs e)
        {
            // Detaches the handler and clears the field, so the next GotoTIRFOnLeftSide call
            // starts a new function instead of cancelling.
            this.gotoTIRFOnLeftSide.Completed -= gotoTIRFOnLeftSide_Completed;
            this.gotoTIRFOnLeftSide = null;
        }

        void gotoTIRFOnRightSide_Completed(object sender, FunctionCompletedEventArgs e)
        {
            this.gotoTIRFOnRightSide.Completed -= gotoTIRFOnRightSide_Completed;
            this.gotoTIRFOnRightSide = null;
        }

        /// <summary>
        /// Initializes the <see cref="LightPathButtonInformation"/>.
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            // The ControlSource and icon strings each give an assembly name and a type name
            // separated by a semicolon.
            this.LightPathButtonInformation.AdvancedModeVisibility = Visibility.Visible;
            this.LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.Popup;
            this.LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.TIRFSliderControl";

            LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightTIRFAngleRightEnabled");

            // Same localized text that GetPopupHeadline returns.
            this.LightPathButtonInformation.PopupHeadline = Localizer.Instance.GetGroupedString("TIRFControl", "TIRFSlider", "TIRF Slider");
        }

        protected override string GetPopupHeadline()
        {
            return Localizer.Instance.GetGroupedString("TIRFControl", "TIRFSlider", "TIRF Slider");
        }

        /// <summary>
        /// Interface method to update the available calibrations
        /// </summary>
        public void UpdateAvailableCalibrations()
        {
            // Public entry point to the same refresh that is used internally.
            FillAvailableCalibrations();
        }

        /// <summary>
        /// Deletes the selected calibration from the disk.
        /// </summary>
        public void DeleteSelectedCalibration()
        {
            // WPF shares the default view among all bindings to the same collection. Its
            // CurrentItem is therefore the entry selected in a list bound to availableCalibrations
            // with current-item synchronization.
            ICollectionView view = CollectionViewSource.GetDefaultView(this.availableCalibrations);
            if (view.CurrentItem != null)
            {
                TIRFOffsetCalibration item = view.CurrentItem as TIRFOffsetCalibration;
                item.DeleteFile();
                // Reloads the list after the file is removed, so the deleted entry disappears from
                // the view.
                FillAvailableCalibrations();

                // Inform the rest of system that something has been changed
                CalibrationManager.Instance.SendCalibrationChangedServiceRequest();
            }
        }

        /// <summary>
        /// Updates the list of available calibrations.
        /// </summary>
        public override void LightPathButtonClicked()
        {
            // Reloads on every click, so calibration files added or removed elsewhere show up when
            // the popup opens.
            FillAvailableCalibrations();
        }

        /// <summary>
        /// Occurs when the value of a property of the associated device has changed.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">A <see cref="PropertyChangedEventArgs"/> data describing the event.</param>
        protected override void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Base handling runs first. Each case then raises the view properties that depend on
            // the reported device property.
            base.Device_PropertyChanged(sender, e);

            switch (e.PropertyName)
            {
                case "ActualTIRFAngle":
                    this.OnPropertyChanged("Header");
                    break;
                case "ActualTIRFAngleSection":
                    // All three flags are raised, because one section change turns one flag on and
                    // another off.
                    this.OnPropertyChanged("IsLeftAngleSection");
                    this.OnPropertyChanged("IsRightAngleSection");
                    this.OnPropertyChanged("IsEPISection");
                    Device.Resynchronize();
                    break;
                case "ActualPenetrationDepth":
                    this.OnPropertyChanged("PenetrationDepth");
                    break;
                case "ActualIsDefaultRefractiveIndex":
                    this.OnPropertyChanged("IsDefaultRefractiveIndex");
                    break;
                case "ActualIsDefaultGlassRefractiveIndex":
                    this.OnPropertyChanged("IsDefaultGlassRefractiveIndex");
                    break;
                case "ActualIsTIRFAngleCalibrated":
                    // A change in calibration state updates both the warning and the tooltip.
                    SetIsWarningShown();
                    break;
            }
        }

        /// <summary>
        /// Is called every time the device changes to update the warning if needed.
        /// </summary>
        protected override void OnDeviceChanged()
        {
            base.OnDeviceChanged();
            // Recomputes the warning for the new device. A null device clears it.
            SetIsWarningShown();
        }

        /// <summary>
        /// Releases the resources used by this instance.
        /// </summary>
        /// <param name="disposing">True, if it should be disposed.</param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                // Detaches the device-manager handler and the Completed handler of any go-to
                // function that is still running.
                DeviceManager.Instance.MicroscopeInitializationStateChanged -= this.DeviceManagerMicroscopeInitializationStateChanged;
                if (this.gotoTIRFOnLeftSide != null)
                {
                    this.gotoTIRFOnLeftSide.Completed -= gotoTIRFOnLeftSide_Completed;
                }
                if (this.gotoTIRFOnRightSide != null)
                {
                    this.gotoTIRFOnRightSide.Completed -= gotoTIRFOnRightSide_Completed;
                }
            }
        }

        private void StartOffsetCalibration()
        {
            // The wizard is identified by its name string.
            ApplicationContext.Current.ShowWizard("TIRFOffsetCalibration");
            // Removing before adding keeps exactly one handler even when the calibration is
            // started several times. The handler also removes itself once the wizard closes.
            ApplicationContext.Current.WizardClosed -= ApplicationContext_WizardClosed;
            ApplicationContext.Current.WizardClosed += ApplicationContext_WizardClosed;
        }

        private void ApplicationContext_WizardClosed(object sender, Application.Wizards.WizardClosedEventArgs e)
        {
            ApplicationContext.Current.WizardClosed -= ApplicationContext_WizardClosed;
            // The list is reloaded only after a finished wizard. A cancelled run leaves it
            // unchanged.
            if (e.IsCanceled == false)
            {
                FillAvailableCalibrations();
            }
        }

        private void DeviceManagerMicroscopeInitializationStateChanged(object sender, EventArgs e)
        {
            // Goes through the property setter, so IsMicroscopeInitialized is raised only when the
            // value actually changes.
            IsMicroscopeInitialized = DeviceManager.Instance.IsMicroscopeInitialized;
            UpdateLaserFlagInTIRFOffsetCalibrationDocument();
        }

        private void UpdateLaserFlagInTIRFOffsetCalibrationDocument()
        {
            // Only ever switches the laser-bench flag on. It does so once the microscope is
            // initialized and has an MTBTIRFLaserPort device; otherwise the flag is left as it is.
            if (isMicroscopeInitialized && Microscope.Instance.HasDevice("MTBTIRFLaserPort"))
            {
                TIRFOffsetCalibration.SetUseLaserBenchModule(true);
            }
        }

        private void FillAvailableCalibrations()
        {
            // Update is called on the document collection before it is read. Then the bound list
            // is cleared and rebuilt from its entries.
            CalibrationDocumentCollection collection = CalibrationManager.Instance.GetDocumentCollection<TIRFOffsetCalibration>();

            // Update the collection
            collection.Update();

            availableCalibrations.Clear();

            foreach (DocumentInfo info in collection.Calibrations)
            {
                // Entries whose document reference is null or not a TIRFOffsetCalibration are
                // skipped.
                TIRFOffsetCalibration item = info.DocumentReference as TIRFOffsetCalibration;

                if (item != null)
                {
                    availableCalibrations.Add(item);
                }
            }
        }

        /// <summary>
        /// Enables or disables a tooltip warning, that the device is not calibrated.        
        /// </summary>
        private void SetIsWarningShown()
        {
            // The warning is on only when all of these hold: not connected to a hardware setting,
            // a device is present, and the device reports the angle as not calibrated. The null
            // check comes before the calibration read.
            IsWarningShown = !IsConnectedToHardwareSetting && this.Device != null && !Device.ActualIsTIRFAngleCalibrated;

            // ToolTip depends on the same inputs, so it is refreshed together with the warning.
            OnPropertyChanged("ToolTip");
        }

        private void TIRFSliderViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The base class raises IsConnectedToHardwareSetting, and this handler on the
            // instance's own event is how the warning follows it.
            if (e.PropertyName == "IsConnectedToHardwareSetting")
            {
                SetIsWarningShown();
            }
        }
    }
}

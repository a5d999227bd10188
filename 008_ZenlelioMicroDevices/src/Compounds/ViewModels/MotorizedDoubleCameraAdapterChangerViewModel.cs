/*
 * Exposes a motorized adapter changer and its focus, X, Y and Phi fine adjustments to the device
 * control. Each requested position writes through to the device and calls ApplyDevice(false) only
 * when the value changes. The actual and measurement positions are read-only pass-throughs. The
 * selected changer element is cached in a field: a write from the view sets the device's position
 * name and number. The cache is refilled from the device's current element when the device is
 * replaced, its configuration changes or it reports a new actual changer position.
 */
using System.ComponentModel;
using System.Windows;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Compounds.ViewModels
{
    #region MotorizedDoubleCameraAdapterChangerViewModel
    /// <summary>
    /// Implements device control for <see cref="MotorizedDoubleCameraAdapterChanger"/>
    /// </summary>
    [DeviceViewModel("MotorizedDoubleCameraAdapterChanger")]
    public class MotorizedDoubleCameraAdapterChangerViewModel : SubsettableDeviceViewModel
    {
        #region Member Variables

        /// <summary>
        /// The currently selected SelectedDoubleCameraAdapterChangerItem
        /// </summary>
        private ChangerElementConfiguration selectedDoubleCameraAdapterChangerItem;
        #endregion


        #region Construction and Initializing
        /// <summary>
        /// Creates new instance of MotorizedDoubleCameraAdapterChangerViewModel.
        /// </summary>
        public MotorizedDoubleCameraAdapterChangerViewModel()
            : base()
        {
        }

        #endregion


        #region Properties
        /// <summary>
        /// Gets or sets the device control holds the view model.
        /// </summary>
        public new MotorizedDoubleCameraAdapterChanger Device
        {
            // The cast yields null without a device and throws for a device of another type.
            get { return (MotorizedDoubleCameraAdapterChanger)base.Device; }
            set { base.Device = value; }
        }

        /// <summary>
        /// Gets my configuration.
        /// </summary>
        public MotorizedDoubleCameraAdapterChangerConfiguration Configuration
        {
            // Needs a device; there is no null check here.
            get { return Device.Configuration; }
        }

        /// <summary>
        /// Gets the header.
        /// </summary>
        /// <value>The header.</value>
        public override string Header
        {
            get
            {
                // Empty until an element is known, for example before the first sync from the
                // device.
                if (SelectedDoubleCameraAdapterChangerItem != null)
                {
                    return SelectedDoubleCameraAdapterChangerItem.Name;
                }
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Gets or sets the SelectedDoubleCameraAdapterChangerItem, represents the current position of changer.
        /// </summary>
        public ChangerElementConfiguration SelectedDoubleCameraAdapterChangerItem
        {
            get
            {
                return this.selectedDoubleCameraAdapterChangerItem;
            }
            set
            {
                // A null value is ignored, leaving both the cache and the device unchanged.
                if (value != null)
                {
                    // There is no equality check, so selecting the current element again still
                    // calls ApplyDevice. The setter raises no notification itself;
                    // SelectedDoubleCameraAdapterChangerItem and Header refresh when the device
                    // reports its actual position.
                    this.selectedDoubleCameraAdapterChangerItem = value;
                    // Name and position are both taken from the same element before ApplyDevice,
                    // so the device receives a matching pair.
                    Device.DoubleCameraAdapterChangerPositionName = this.selectedDoubleCameraAdapterChangerItem.UniqueName;
                    Device.DoubleCameraAdapterChangerPosition = this.selectedDoubleCameraAdapterChangerItem.Position;

                    ApplyDevice(false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the focus adjust position
        /// </summary>
        public double FocusAdjustPosition
        {
            get { return Device.FocusAdjustPosition; }
            set
            {
                // Exact double compare, so an equal write skips ApplyDevice. X, Y and Phi follow
                // the same pattern.
                if (Device.FocusAdjustPosition != value)
                {
                    Device.FocusAdjustPosition = value;
                    ApplyDevice(false);
                }
            }
        }

        /// <summary>
        /// Get the focus adjust actual position
        /// </summary>
        public double FocusAdjustActualPosition
        {
            // What the device reports, which can lag behind the requested FocusAdjustPosition.
            get { return Device.FocusAdjustActualPosition; }
        }

        /// <summary>
        /// Get the focus adjust actual measurement position
        /// </summary>
        public double FocusAdjustActualMeasurementPosition
        {
            get { return Device.FocusAdjustActualMeasurementPosition; }
        }

        /// <summary>
        /// Gets or sets the X adjust position
        /// </summary>
        public double XAdjustPosition
        {
            get { return Device.XAdjustPosition; }
            set
            {
                if (Device.XAdjustPosition != value)
                {
                    Device.XAdjustPosition = value;
                    ApplyDevice(false);
                }
            }
        }

        /// <summary>
        /// Get the X adjust actual position
        /// </summary>
        public double XAdjustActualPosition
        {
            get { return Device.XAdjustActualPosition; }
        }

        /// <summary>
        /// Get the X adjust actual measurement position
        /// </summary>
        public double XAdjustActualMeasurementPosition
        {
            get { return Device.XAdjustActualMeasurementPosition; }
        }

        /// <summary>
        /// Gets or sets the Y adjust position
        /// </summary>
        public double YAdjustPosition
        {
            get { return Device.YAdjustPosition; }
            set
            {
                if (Device.YAdjustPosition != value)
                {
                    Device.YAdjustPosition = value;
                    ApplyDevice(false);
                }
            }
        }

        /// <summary>
        /// Get the Y adjust actual position
        /// </summary>
        public double YAdjustActualPosition
        {
            get { return Device.YAdjustActualPosition; }
        }

        /// <summary>
        /// Get the Y adjust actual measurement position
        /// </summary>
        public double YAdjustActualMeasurementPosition
        {
            get { return Device.YAdjustActualMeasurementPosition; }
        }

        /// <summary>
        /// Gets or sets the Phi adjust position
        /// </summary>
        public double PhiAdjustPosition
        {
            get { return Device.PhiAdjustPosition; }
            set
            {
                if (Device.PhiAdjustPosition != value)
                {
                    Device.PhiAdjustPosition = value;
                    ApplyDevice(false);
                }
            }
        }

        /// <summary>
        /// Get the Phi adjust actual position
        /// </summary>
        public double PhiAdjustActualPosition
        {
            get { return Device.PhiAdjustActualPosition; }
        }

        /// <summary>
        /// Get the Phi adjust actual measurement position
        /// </summary>
        public double PhiAdjustActualMeasurementPosition
        {
            get { return Device.PhiAdjustActualMeasurementPosition; }
        }
        #endregion


        #region MotorizedDoubleCameraAdapterChangerViewModel Processing
        /// <summary>
        /// Gets called when the device is changed.
        /// </summary>
        protected override void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.Device_PropertyChanged(sender, e);
            // An actual position change and a configuration change both re-read the current
            // element, so the selection follows the device rather than the last value the view
            // wrote.
            if (e.PropertyName.Equals("DoubleCameraAdapterChangerActualPosition", System.StringComparison.Ordinal))
            {
                SetSelectedDoubleCameraAdapterChangerItem();
            }
            else if (e.PropertyName.Equals("Configuration", System.StringComparison.Ordinal))
            {
                SetSelectedDoubleCameraAdapterChangerItem();
            }
        }

        /// <summary>
        /// Gets called when the device is changed
        /// </summary>
        protected override void OnDeviceChanged()
        {
            // Base handling first, then the cache is filled from the new device.
            base.OnDeviceChanged();
            SetSelectedDoubleCameraAdapterChangerItem();
        }

        /// <summary>
        /// Initializes the light path button information.
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            // Unlike the light source panel, advanced mode is visible here, and the headline is a
            // fixed string rather than a localized one.
            LightPathButtonInformation.AdvancedModeVisibility = Visibility.Visible;
            LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.Switch;
            LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Compounds.Controls.MotorizedDoubleCameraAdapterChangerControl";
            LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightDualCameraAdapter");
            LightPathButtonInformation.PopupHeadline = "Lyra";
        }
        #endregion


        #region Private methods
        /// <summary>
        /// Assigns the SelectedChangerPosition from device and update the Properties.
        /// </summary>
        private void SetSelectedDoubleCameraAdapterChangerItem()
        {
            // Can run when the device is replaced by null; the cache then keeps its old element.
            if (Device == null)
            {
                return;
            }

            // Writes the field, not the property, so syncing from the device never calls
            // ApplyDevice. Header is raised too because it is built from this element.
            this.selectedDoubleCameraAdapterChangerItem = Device.CurrentDoubleCameraAdapterChangerItem;
            OnPropertyChanged("SelectedDoubleCameraAdapterChangerItem");
            OnPropertyChanged("Header");
        }
        #endregion
    }
    #endregion
}

/*
 * Presents a transmitted-light illumination unit made of a contrast changer, a best-mode changer
 * and a lamp. Setters write targets to the device and apply them. Each availability flag combines
 * the presence of a configuration, the component's availability and its broken state. Device
 * notifications keep the selected contrast item and the lamp-on state current; the lamp-on state
 * drives the light-path icon. When the device or its configuration changes, the lamp intensity is
 * clamped into the configured limits. FillSubsettableParameters exposes each available component's
 * target parameter group as a named subset.
 */
namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Data;

    using Zenlelio.Micro.Devices.Compounds;
    using Zenlelio.Micro.Devices.ViewModels;
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Resources.Icons;
    using Zenlelio.Micro.Utilities;

    [DeviceViewModel("TLWegaIllumination")]
    public class TransmittedLightIlluminationUnitViewModel : SubsettableDeviceViewModel
    {
        /// <summary>
        /// Mirrors the device's current contrast position. It is set either by the bound setter or,
        /// without an apply, by SetSelectedContrastChangerItem from what the device reports.
        /// </summary>
        ChangerElementConfiguration selectedContrastChangerItem = null;

        #region Device

        /// <summary>
        /// Gets or sets the associated device.
        /// </summary>
        public new TransmittedLightIlluminationUnit Device
        {
            get { return (TransmittedLightIlluminationUnit)base.Device; }
            set { base.Device = value; }
        }

        #endregion Device

        #region Header

        /// <summary>
        /// Overrides the <see cref="MainViewModel.Header"/>
        /// </summary>
        public override string Header
        {
            get
            {
                // Shows the selected contrast element's name, or an empty string when none is
                // known.
                if (this.SelectedContrastChangerItem != null)
                {
                    return this.SelectedContrastChangerItem.Name;
                }

                return string.Empty;
            }
        }

        #endregion Header

        #region Configuration

        /// <summary>
        /// Returns the configuration to easily access the contained <see cref="ParameterConfiguration"/>-objects.
        /// </summary>
        public TLIlluminationUnitConfiguration Configuration
        {
            get { return Device.Configuration; }
        }

        #endregion Configuration

        #region SelectedContrastChangerItem

        /// <summary>
        /// Gets the currently selected contrast position.
        /// </summary>
        public ChangerElementConfiguration SelectedContrastChangerItem
        {
            get { return this.selectedContrastChangerItem; }

            set
            {
                // A null selection is ignored, so the previous item and the device stay unchanged.
                if (value != null)
                {
                    this.selectedContrastChangerItem = value;
                    // Both the unique name and the position are written before ApplyDevice, so one
                    // apply carries the whole change. The setter raises no notification itself;
                    // when the device reports ContrastChangerActualPosition, the field is replaced
                    // with the device's current item.
                    this.Device.ContrastChangerPositionName = selectedContrastChangerItem.UniqueName;
                    this.Device.ContrastChangerPosition = selectedContrastChangerItem.Position;
                    this.ApplyDevice();
                }
            }
        }

        #endregion SelectedContrastChangerItem

        #region IsContrastChangerAvailable

        /// <summary>
        /// Gets hether the contrast changer is available.
        /// </summary>
        public bool IsContrastChangerAvailable
        {
            // True only when a configuration exists, the changer is available and not broken, and
            // it has at least one element. An empty element list makes it false.
            get { return Configuration != null && Configuration.ContrastChanger.IsAvailable && !Configuration.ContrastChanger.IsBroken && Configuration.ChangerElementsContrastChanger.Count > 0; }
        }

        #endregion IsContrastChangerAvailable

        #region IsBestModeOn

        /// <summary>
        /// Gets or sets if the best mode is on.
        /// </summary>
        public bool IsBestModeOn
        {
            get { return this.Device.IsBestModeOn; }

            set
            {
                // Skips the apply when the value is unchanged. ApplyDevice is called with its
                // default arguments here.
                if (this.Device.IsBestModeOn != value)
                {
                    this.Device.IsBestModeOn = value;
                    this.ApplyDevice();
                }
            }
        }

        #endregion IsBestModeOn

        #region IsBestModeChangerAvailable

        /// <summary>
        /// Gets if the best mode changer is available.
        /// </summary>
        public bool IsBestModeChangerAvailable
        {
            // Availability here comes from the configuration's IsModeChangerAvailable property,
            // combined with the mode changer's broken state.
            get { return Configuration != null && Configuration.IsModeChangerAvailable && !Configuration.ModeChanger.IsBroken; }
        }

        #endregion IsBestModeChangerAvailable

        #region Intensity

        /// <summary>
        /// Gets or sets the desired intensity of the lamp.
        /// </summary>
        public double Intensity
        {
            get
            {
                return this.Device.Intensity;
            }

            set
            {
                if (this.Device.Intensity != value)
                {
                    this.Device.Intensity = value;
                    // Intensity is the only setter in this class that uses delayed applies.
                    this.ApplyDevice(delayedApplies: true);
                }
            }
        }

        #endregion Intensity

        #region ActualIntensity

        /// <summary>
        /// Gets the actual intensity of the lamp.
        /// </summary>
        public double ActualIntensity
        {
            get
            {
                return this.Device.ActualIntensity;
            }
        }

        #endregion ActualIntensity

        #region ActualLampActive

        /// <summary>
        /// Gets the actual state of the lamp.
        /// </summary>
        public bool ActualLampActive
        {
            get
            {
                return this.Device.ActualLampActive;
            }
        }

        #endregion ActualLampActive

        #region IsOn

        /// <summary>
        /// Gets if the lamp is on.
        /// </summary>
        public bool IsOn
        {
            // Zero intensity counts as off even when the lamp is active, and an unavailable or
            // broken lamp is always off. For example, an actual intensity of 2.5 with the lamp
            // active and available gives true.
            get { return ActualIntensity > 0 && ActualLampActive && IsLampAvailable; }
        }

        #endregion IsOn

        #region IntensitySmallChange

        /// <summary>
        /// Gets the small change step of the intensity.
        /// </summary>
        public double IntensitySmallChange
        {
            get
            {
                // A fixed step that does not depend on the configuration, even though a
                // configuration change raises a notification for it.
                return 0.1;
            }
        }

        #endregion IntensitySmallChange

        #region IntensityUnit

        /// <summary>
        /// Gets the unit of the intensity.
        /// </summary>
        public string IntensityUnit
        {
            get
            {
                // Only the exact, case-sensitive text "Volt" is shortened to "V". Any other unit
                // is returned as configured.
                if (Configuration.IntensityUnit.Equals("Volt"))
                {
                    return "V";
                }
                return Configuration.IntensityUnit;
            }
        }

        #endregion IntensityUnit

        #region IntensityStringFormat

        /// <summary>
        /// Gets the format to display the intensity.
        /// </summary>
        public string IntensityStringFormat
        {
            get
            {
                // Composite format with one decimal; for example, 3.14 is shown as 3.1.
                return "{0:F1}";
            }
        }

        #endregion IntensityStringFormat

        #region IsLampAvailable

        /// <summary>
        /// Gets whether the lamp is available.
        /// </summary>
        public bool IsLampAvailable
        {
            // True only when a configuration exists and its lamp is available and not broken. IsOn
            // depends on this flag.
            get { return Configuration != null && Configuration.Lamp.IsAvailable && !Configuration.Lamp.IsBroken; }
        }

        #endregion IsLampAvailable

        /// <summary>
        /// Is called every time the device changes to update the selected contrast and the intensity limits.
        /// </summary>
        protected override void OnDeviceChanged()
        {
            base.OnDeviceChanged();

            // With no device there is nothing to read, so the contrast selection and the intensity
            // clamp are skipped.
            if (Device == null)
            {
                return;
            }

            // For every new device, the contrast selection is read back from the device and an
            // out-of-range intensity is clamped.
            SetSelectedContrastChangerItem();
            EnforceValues();
        }

        /// <summary>
        /// Occurs when the value of a property of the associated device has changed.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">A <see cref="PropertyChangedEventArgs"/> data describing the event.</param>
        protected override void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.Device_PropertyChanged(sender, e);

            // Each branch handles one property name and returns. Names not listed get only the
            // base handling.
            if (e.PropertyName.Equals("ContrastChangerActualPosition"))
            {
                SetSelectedContrastChangerItem();
                return;
            }
            if (e.PropertyName.Equals("ActualIntensity"))
            {
                // IsOn depends on both ActualIntensity and ActualLampActive, so a change of either
                // re-raises it. This also updates the icon bound in
                // LightPathButtonInformation_IconCreated.
                OnPropertyChanged("IsOn");
                return;
            }
            if (e.PropertyName.Equals("ActualLampActive"))
            {
                OnPropertyChanged("IsOn");
                return;
            }
            if (e.PropertyName.Equals("Configuration"))
            {
                // A new configuration can change availability, limits and the contrast elements.
                // So every derived property is re-raised, and the intensity is clamped again
                // against the new limits.
                SetSelectedContrastChangerItem();
                OnPropertyChanged("IntensitySmallChange");
                OnPropertyChanged("IntensityStringFormat");
                OnPropertyChanged("IntensityUnit");
                OnPropertyChanged("SelectedContrastChangerItem");
                OnPropertyChanged("Header");
                OnPropertyChanged("IsContrastChangerAvailable");
                OnPropertyChanged("IsBestModeChangerAvailable");
                OnPropertyChanged("IsLampAvailable");
                OnPropertyChanged("IsOn");
                EnforceValues();
                return;
            }
        }

        /// <summary>
        /// Initializes the <see cref="LightPathButtonInformation"/>.
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            this.LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.Popup;

            // Removing before adding keeps a single handler if this initialization runs more than
            // once.
            this.LightPathButtonInformation.IconCreated -= LightPathButtonInformation_IconCreated;
            this.LightPathButtonInformation.IconCreated += LightPathButtonInformation_IconCreated;
            this.LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.TLIlluminationUnitControl";
            LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightLampHalogen");

            this.LightPathButtonInformation.PopupHeadline = "TL Illumination Unit";
        }

        /// <summary>
        /// Fills the <see cref='SubsettableDeviceViewModel.SubsettableParameters'/> collection, informing derived classes
        /// that they can safely fill that collection with information when they've overridden
        /// this method (they shouldn't call <see cref="FillParameterGroup"/> or <see cref="CompleteFillParameterGroup"/>).
        /// </summary>
        protected override void FillSubsettableParameters()
        {
            base.FillSubsettableParameters();

            // With no device or configuration, nothing is added and the method returns before
            // CompleteFillSubsettableParameters.
            if (Device == null || Configuration == null)
            {
                return;
            }

            // A component is added only when its configuration exists and is available and its
            // group is found among the device's target parameters. Its broken state is not checked
            // here.
            if ((Configuration.ContrastChanger != null) && (Configuration.ContrastChanger.IsAvailable))
            {
                ParameterCollection group = this.Device.TargetParameterGroup.Find(ComponentIds.DL450ContrastChanger);

                if (group != null)
                {
                    // The subsets are keyed "Contrast", "BestMode" and "Lamp".
                    this.SubsettableParameters["Contrast"] = new ParametersSubset(group);
                }
            }

            if ((Configuration.ModeChanger != null) && (Configuration.ModeChanger.IsAvailable))
            {
                ParameterCollection group = this.Device.TargetParameterGroup.Find(ComponentIds.DL450BestModeOnOffChanger);

                if (group != null)
                {
                    this.SubsettableParameters["BestMode"] = new ParametersSubset(group);
                }
            }

            if ((Configuration.Lamp != null) && (Configuration.Lamp.IsAvailable))
            {
                ParameterCollection group = this.Device.TargetParameterGroup.Find(ComponentIds.DL450Lamp);

                if (group != null)
                {
                    this.SubsettableParameters["Lamp"] = new ParametersSubset(group);
                }
            }

            CompleteFillSubsettableParameters();
        }

        private void LightPathButtonInformation_IconCreated(object sender, System.EventArgs e)
        {
            // Only the halogen lamp icon is bound; other icon types are left unchanged.
            var icon = sender as PathofLightLampHalogen;

            if (icon == null)
            {
                return;
            }

            // Binds the icon's IsOn to this view model's IsOn, so the icon follows the
            // notifications raised in Device_PropertyChanged.
            var binding = new System.Windows.Data.Binding();
            binding.Source = this;
            binding.Path = new PropertyPath("IsOn");
            icon.SetBinding(PathofLightLampHalogen.IsOnProperty, binding);
        }

        /// <summary>
        /// Sets a the selected contrast as <see cref='selectedContrastChangerItem'/>.
        /// </summary>
        private void SetSelectedContrastChangerItem()
        {
            if (Device == null)
            {
                return;
            }

            // Writes the field, not the property, so reading back the device position does not
            // trigger another apply.
            this.selectedContrastChangerItem = this.Device.GetCurrentContrastChangerItem();
            this.OnPropertyChanged("SelectedContrastChangerItem");
            this.OnPropertyChanged("Header");
        }

        private void EnforceValues()
        {
            // Runs only when IsAlive is true and the microscope is initialized. Intensities
            // already inside the limits are left untouched.
            if ((IsAlive) && (DeviceManager.Instance.IsMicroscopeInitialized))
            {
                if ((Intensity < Configuration.MinLampIntensity) || (Intensity > Configuration.MaxLampIntensity))
                {
                    // Clamps into the configured range. With limits 0 to 12, an intensity of 15
                    // gives Min(15, 12) = 12 and then Max(0, 12) = 12, while -1 gives Max(0, -1) =
                    // 0.
                    double intensity = System.Math.Max(Configuration.MinLampIntensity, System.Math.Min(Intensity, Configuration.MaxLampIntensity));

                    // The clamped value is written as an invariant-culture string into the
                    // parameters found with the flag false and with the flag true, and each is
                    // marked InternallyChanged. ApplyDevice is not called here.
                    Parameter currentParameter = Device.FindParameter(ComponentIds.DL450Lamp, "Intensity", false);
                    if (currentParameter != null)
                    {
                        currentParameter.Value = PropertyConverter.GetInvariantStringFromDouble(intensity);
                        currentParameter.Status = ParameterStatus.InternallyChanged;
                    }
                    Parameter targetParameter = Device.FindParameter(ComponentIds.DL450Lamp, "Intensity", true);
                    if (targetParameter != null)
                    {
                        targetParameter.Value = PropertyConverter.GetInvariantStringFromDouble(intensity);
                        targetParameter.Status = ParameterStatus.InternallyChanged;
                    }
                }
            }
        }
    }
}

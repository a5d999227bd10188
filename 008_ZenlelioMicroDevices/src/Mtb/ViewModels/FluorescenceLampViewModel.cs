/*
 * Presents a fluorescence lamp as a light-path button. Its header shows the actual intensity and
 * unit, or a warming-up text while the lamp isn't active. It offers an intensity setter and two
 * mutually exclusive level check boxes bound to the device Level. Checking a box writes Level and
 * applies it to the device. Device Level changes flow back through Device_PropertyChanged into
 * SetLampLevelDependencies, which reads the Level parameter and re-checks the matching box. The
 * icon's on state is bound to IsActive.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Data;
using Zenlelio.Micro;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources.Icons;
using Zenlelio.Micro.Scripting;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    /// <summary>
    /// A view-model implementation for the FluorescenceLamp device.
    /// </summary>
    [DeviceViewModel(MicroDeviceTypeValues.MTBFluoLamp)]
    public class FluorescenceLampViewModel : LightPathDeviceViewModel
    {
        #region Private members

        /// <summary>
        /// Level check-box flags: checking one clears the other, and level 0 clears both through
        /// SetNoLevelChecked.
        /// </summary>
        private bool isLevel1Checked;
        private bool isLevel2Checked;

        #endregion Private members

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="FluorescenceLampViewModel"/> class.
        /// </summary>
        public FluorescenceLampViewModel()
        {
        }

        #endregion Constructor

        #region Public properties

        /// <summary>
        /// Gets or sets the device for this view-model.
        /// </summary>
        /// <value>The device.</value>
        public new FluorescenceLamp Device
        {
            get
            {
                return (FluorescenceLamp)base.Device;
            }

            set
            {
                base.Device = value;
            }
        }

        /// <summary>
        /// Gets the configuration of the device.
        /// </summary>
        public FluorescenceLampConfiguration Configuration
        {
            get { return this.Device.Configuration; }
        }

        /// <summary>
        /// Gets the header.
        /// </summary>
        /// <value>The header.</value>
        public override string Header
        {
            get
            {
                // Not active covers both warming up and a device that isn't alive; both show the
                // warming-up text.
                if (this.IsActive)
                {
                    // One decimal in the current culture, e.g. 42.37 with unit W gives "42.4 W".
                    return this.ActualIntensity.ToString("0.0") + " " + this.IntensityUnit;
                }

                return "Warming up ...";
            }
        }

        public string IntensityUnit
        {
            get
            {
                // Unlike the halogen lamp, the unit is shown exactly as configured, and it is
                // empty when there is no configuration.
                if (this.Configuration != null)
                {
                    return this.Configuration.PositionUnit;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets or sets the intensity.
        /// </summary>
        /// <value>The intensity.</value>
        public double Intensity
        {
            get
            {
                return this.Device.Intensity;
            }

            set
            {
                // Exact comparison, so an unchanged value is not written or applied; unlike the
                // halogen lamp, no mode switch happens here.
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
        /// <value>The actual intensity.</value>
        public double ActualIntensity
        {
            get
            {
                return this.Device.ActualIntensity;
            }
        }

        /// <summary>
        /// Gets or sets the level.
        /// </summary>
        /// <value>The level.</value>
        public int Level
        {
            get
            {
                return this.Device.Level;
            }

            set
            {
                // Applies only when the level really changes, so re-checking the box that matches
                // the current level causes no apply.
                if (this.Device.Level != value)
                {
                    this.Device.Level = value;

                    this.ApplyDevice(true);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether level 1 for LevelChanger is checked.
        /// </summary>
        /// <value>
        /// <c>true</c> if level 1 for LevelChanger is checked; otherwise, <c>false</c>.
        /// </value>
        public bool IsLevel1Checked
        {
            get
            {
                return this.isLevel1Checked;
            }

            set
            {
                if (this.isLevel1Checked != value)
                {
                    this.isLevel1Checked = value;
                    this.OnPropertyChanged("IsLevel1Checked");

                    // Checking level 1 clears level 2 and sets Level, which applies only if the
                    // device level differs; unchecking changes nothing on the device.
                    if (this.isLevel1Checked)
                    {
                        this.IsLevel2Checked = false;
                        this.Level = 1;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether level 2 for LevelChanger is checked.
        /// </summary>
        /// <value>
        /// <c>true</c> if level 2 for LevelChanger is checked; otherwise, <c>false</c>.
        /// </value>
        public bool IsLevel2Checked
        {
            get
            {
                return this.isLevel2Checked;
            }

            set
            {
                if (this.isLevel2Checked != value)
                {
                    this.isLevel2Checked = value;
                    this.OnPropertyChanged("IsLevel2Checked");

                    // Mirrors level 1: checking clears the other box and requests level 2.
                    if (this.isLevel2Checked)
                    {
                        this.IsLevel1Checked = false;
                        this.Level = 2;
                    }
                }
            }
        }

        public bool IsActive
        {
            get
            {
                // True once warm-up has finished and the device is alive; re-raised on
                // ActualIsWarmingUp and IsAlive changes.
                return !this.Device.ActualIsWarmingUp && this.IsAlive;
            }
        }

        #endregion Public properties

        #region Public methods

        public void SetNoLevelChecked()
        {
            // Writes the fields directly instead of using the setters, so clearing both boxes
            // never changes Level or applies the device.
            this.isLevel1Checked = false;
            this.isLevel2Checked = false;

            // Both notifications are raised even if the flags were already false.
            this.OnPropertyChanged("IsLevel1Checked");
            this.OnPropertyChanged("IsLevel2Checked");
        }

        /// <summary>
        /// Called when the device has been changed.
        /// </summary>
        protected override void OnDeviceChanged()
        {
            base.OnDeviceChanged();

            if (this.Device == null)
            {
                return;
            }

            // Syncs the level boxes for each newly attached device; a null device has already
            // returned above.
            this.SetLampLevelDependencies();
        }

        /// <summary>
        /// Handles the PropertyChanged event of the Device control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">
        /// The <see cref="System.ComponentModel.PropertyChangedEventArgs" /> instance containing the event data.
        /// </param>
        protected override void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.Device_PropertyChanged(sender, e);

            // The header depends on both the actual intensity and the warm-up state, so both
            // branches raise it.
            if (e.PropertyName.Equals("ActualIntensity", StringComparison.Ordinal))
            {
                this.OnPropertyChanged("Header");
            }
            else if (e.PropertyName.Equals("Level", StringComparison.Ordinal))
            {
                this.SetLampLevelDependencies();
            }
            else if (e.PropertyName.Equals("ActualIsWarmingUp", StringComparison.Ordinal))
            {
                this.OnPropertyChanged("IsActive");
                this.OnPropertyChanged("Header");
            }
            else if (e.PropertyName.Equals("Configuration", StringComparison.Ordinal))
            {
                // A new configuration can change the unit text, so IntensityUnit is re-raised.
                this.OnPropertyChanged("IntensityUnit");
            }
            else if (e.PropertyName.Equals("IsAlive", StringComparison.Ordinal))
            {
                this.OnPropertyChanged("IsActive");
                this.OnPropertyChanged("Header");
            }
        }

        /// <summary>
        /// Initializes the light path button information.
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            base.LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.Popup;
            // Remove-then-add keeps exactly one subscription if initialisation runs more than
            // once.
            base.LightPathButtonInformation.IconCreated -= this.LightPathButtonInformation_IconCreated;
            base.LightPathButtonInformation.IconCreated += this.LightPathButtonInformation_IconCreated;
            base.LightPathButtonInformation.ControlSource =
                "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.FluorescenceLampControl";
            base.LightPathButtonInformation.AddIconSource(
                "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightLampHBO");
            base.LightPathButtonInformation.PopupHeadline = "Fluorescence Lamp";
        }

        private void LightPathButtonInformation_IconCreated(object sender, EventArgs e)
        {
            // Only the HBO lamp icon is bound; other icons are ignored.
            PathofLightLampHBO pathOfLightLampHBO = sender as PathofLightLampHBO;
            if (pathOfLightLampHBO == null)
            {
                return;
            }

            Binding binding = new Binding();
            binding.Source = this;
            // The icon's IsOn follows IsActive here, not the intensity as with the halogen lamp.
            binding.Path = new PropertyPath("IsActive", new object[0]);
            pathOfLightLampHBO.SetBinding(PathofLightLampHBO.IsOnProperty, binding);
        }

        private void SetLampLevelDependencies()
        {
            var levelValue = this.Device.FindParameter(this.Device.ComponentId, "Level", false).ToInt32Value(0);

            // A value of 0 clears both boxes without touching the device. A value of 1 or 2 checks
            // the matching box, whose setter writes Level back and applies only if the level
            // differs. Any other value leaves the boxes as they are.
            switch (levelValue)
            {
                case 0:
                    SetNoLevelChecked();
                    break;
                case 1:
                    this.IsLevel1Checked = true;
                    break;
                case 2:
                    this.IsLevel2Checked = true;
                    break;
                default:
                    break;
            }
        }

        #endregion Public methods
    }
}

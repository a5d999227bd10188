/*
 * Presents an eyepiece as a light-path button. Its header is the device's theoretical total
 * magnification rounded to one decimal with an x suffix. Its tooltip is the configuration name
 * plus, when connected to a hardware setting, that setting's tooltip. The header follows device
 * changes through Device_PropertyChanged. DoCustomNonPopupLogic hands the device to
 * LightPathHelper.RecursiveLightPathSetter.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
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
    /// A view-model implementation for the Eyepiece device.
    /// </summary>
    [DeviceViewModel(MicroDeviceTypeValues.MTBEyePiece)]
    public class EyepieceViewModel : LightPathDeviceViewModel
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="EyepieceViewModel"/> class.
        /// </summary>
        public EyepieceViewModel()
        {
        }

        #endregion Constructor

        #region Public properties

        /// <summary>
        /// Gets the device for this view-model.
        /// </summary>
        /// <value>The device.</value>
        public new Eyepiece Device
        {
            get
            {
                // Get-only, so the device can't be replaced through this typed property, only
                // through the base Device.
                return (Eyepiece)base.Device;
            }
        }

        /// <summary>
        /// Gets the header.
        /// </summary>
        /// <value>The header.</value>
        public override string Header
        {
            get
            {
                EyepieceConfiguration configuration = this.Device.Configuration;
                // Without a configuration the header is empty instead of showing a magnification.
                if (configuration != null)
                {
                    // Rounds before formatting, e.g. 63.04 becomes 63.0 and 99.96 becomes 100.0,
                    // then adds the x suffix.
                    return PropertyConverter.GetInvariantStringFromDouble(Math.Round(this.TheoreticalTotalMagnification, 1)) + "x";
                }

                return string.Empty;
            }
        }

        public override string ToolTip
        {
            get
            {
                if (this.Device == null || this.Device.Configuration == null)
                {
                    return string.Empty;
                }

                // For a device with a configuration the configuration name is always shown; only the
                // hardware-setting part is optional.
                return this.Device.Configuration.Name + 
                    (this.IsConnectedToHardwareSetting ? ": " + this.ConnectedToHardwareSettingToolTip : string.Empty);
            }
        }

        /// <summary>
        /// Gets the eyepiece's theoretical total magnification.
        /// </summary>
        public double TheoreticalTotalMagnification
        {
            get
            {
                return this.Device.TheoreticalTotalMagnification;
            }
        }

        public override void DoCustomNonPopupLogic()
        {
            // The as cast gives null for a device that isn't a LightPathDevice, and that null is
            // passed on unchanged.
            LightPathHelper.RecursiveLightPathSetter(this.Device as LightPathDevice, System.String.Empty, null);
        }

        #endregion Public properties

        #region Public methods

        /// <summary>
        /// Initializes the light path button information.
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            this.LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.Nothing;
            // Uses Nothing behaviour, so unlike the lamps no ControlSource is set, and the button
            // is disabled in the settings editor.
            this.LightPathButtonInformation.IsDisabledInSettingsEditor = true;

            this.LightPathButtonInformation.AddIconSource(
                "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightTube");
            this.LightPathButtonInformation.PopupHeadline = "Eyepiece";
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

            // Only a magnification change refreshes the header; the tooltip is not re-raised here.
            if (e.PropertyName == "TheoreticalTotalMagnification")
            {
                this.OnPropertyChanged("Header");
            }
        }

        #endregion Public methods
    }
}

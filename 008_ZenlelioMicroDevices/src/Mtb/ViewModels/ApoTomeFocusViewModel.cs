/*
 * Presents a servo-driven focus of the structured-illumination module as a light path item, with
 * its rounded actual position and unit as the header. Setting Position writes the target to the
 * servo and applies it at once, and actual-position changes from the device refresh the header.
 */
using System;
using System.ComponentModel;
using System.Windows.Threading;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.GUI;
using System.Windows.Controls;
using System.Windows;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    [DeviceViewModel("MTBRLApoTomeFocus")]
    public class ApoTomeFocusViewModel : LightPathDeviceViewModel
    {
        #region Properties

        /// <summary>
        /// The device attached to this view model
        /// </summary>
        public new Servo Device
        {
            get
            {
                return (Servo)base.Device;
            }
            set
            {
                base.Device = value;
            }
        }

        /// <summary>
        /// Configuration for this DeviceViewModel
        /// </summary>
        public new ServoConfiguration Configuration
        {
            get
            {
                // Read through Device, so a device must already be set.
                return this.Device.Configuration;
            }
        }
        public override string Header
        {
            get
            {
                // Rounds to whole units; for example, ActualPosition 12.6 gives 13, a space and
                // the position unit. Math.Round rounds halves to even, so 12.5 gives 12.
                return Math.Round(this.ActualPosition, 0).ToString("0") + " " + this.Device.Configuration.PositionUnit;
            }
        }
        public override string ToolTip
        {
            get 
            {
                return "ApoTome Focus";
            }
        }

        public double Position
        {
            get
            {
                return this.Device.Position;
            }
            set
            {
                // Equal values skip both the write and the apply, so setting the same value again
                // sends nothing to the hardware.
                if (this.Device.Position != value)
                {
                    this.Device.Position = value;
                    this.ApplyDevice(false);
                }
            }
        }

        public double ActualPosition
        {
            get
            {
                return this.Device.ActualPosition;
            }
        }

        public bool IsPositionChangeable
        {
            get
            {
                // Only a motorized configuration allows position changes.
                return this.Device.Configuration.Motorization == DeviceConfiguration.MotorizationMode.Motorized;
            }
        }

        #endregion

        #region Methods

        protected override void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.Device_PropertyChanged(sender, e);

            // Header is derived from ActualPosition, so its change has to be raised here for the
            // bound text to update.
            if (e.PropertyName.Equals("ActualPosition", StringComparison.Ordinal))
            {
                this.OnPropertyChanged("Header");
            }
        }

        #endregion
    }
}

/*
 * Drives a servo phase position from the light-path button. The header shows the measured position
 * rounded to a whole number, followed by its unit. The Position setter forwards a new target to
 * the device and applies it. When the device reports a new ActualPosition, the header is
 * refreshed.
 */
using System;
using System.ComponentModel;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    [DeviceViewModel("MTBRLApoTomePhase")]
    public class ApoTomePhaseViewModel : LightPathDeviceViewModel
    {
        #region Properties

        public new ApoTomePhase Device
        {
            get { return (ApoTomePhase)base.Device; }
            set { base.Device = value; }
        }

        public ServoConfiguration Configuration
        {
            get { return Device.Configuration; }
        }

        public override string Header
        {
            get
            {
                const int decimalPlaces = 0;
                const string integerFormat = "0";
                // Header reads ActualPosition, not the target Position. Math.Round uses banker's
                // rounding by default, so 12.5 shows as "12" and 13.5 as "14", each followed by a
                // space and the unit.
                return Math.Round(ActualPosition, decimalPlaces).ToString(integerFormat) + " " + Device.Configuration.PositionUnit;
            }
        }

        public override string ToolTip
        {
            get { return "ApoTome Phase"; }
        }

        public double Position
        {
            get
            {
                return Device.Position;
            }
            set
            {
                // An equal value returns early, so binding the same number again does not call
                // ApplyDevice.
                if (Device.Position != value)
                {
                    Device.Position = value;
                    ApplyDevice(false);
                }
            }
        }

        public double ActualPosition
        {
            get { return Device.ActualPosition; }
        }

        public bool IsPositionChangeable
        {
            get { return Device.Configuration.Motorization == DeviceConfiguration.MotorizationMode.YesWithPositionChange; }
        }

        #endregion

        #region Implementional stuff

        protected override void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.Device_PropertyChanged(sender, e);
            // Header is derived from ActualPosition, so its binding is refreshed here, after the
            // base handling has run.
            if(e.PropertyName.Equals("ActualPosition", StringComparison.Ordinal))
            {
                OnPropertyChanged("Header");
            }
        }

        #endregion
    }
}

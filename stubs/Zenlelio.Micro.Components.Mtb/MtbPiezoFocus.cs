// Stand-in for the service's MTB piezo focus component: a piezo drive that moves the objective within a short range around its neutral (middle) position; its voltage is linear in the position (0 V at the lower end, MaxVoltage at the upper end) and a move takes the settling time plus the distance at its speed.
using System;
using System.Globalization;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.Components.Mtb
{
    public class MtbPiezoFocus : MtbComponent
    {
        private readonly PiezoFocusConfiguration configuration;

        public MtbPiezoFocus(string componentId, Device device, PiezoFocusConfiguration configuration, SubHardwareManager manager)
            : base(componentId, device, manager)
        {
            this.configuration = configuration;
        }

        public new PiezoFocusConfiguration Configuration
        {
            get { return configuration; }
        }

        /// <summary>
        /// The middle of the travel range, where an experiment's offsets start from.
        /// </summary>
        public double NeutralPosition
        {
            get { return (configuration.MinPosition + configuration.MaxPosition) / 2.0; }
        }

        /// <summary>
        /// The position reached (micrometers).
        /// </summary>
        public double Position
        {
            get
            {
                Parameter actual = Device.FindParameter(Device.ComponentId, "Position", true);
                return actual != null ? actual.ToDoubleValue(NeutralPosition) : NeutralPosition;
            }
        }

        /// <summary>
        /// Moves to the position; a position outside the travel range is refused.
        /// </summary>
        public bool SetPosition(double position)
        {
            if (position < configuration.MinPosition || position > configuration.MaxPosition)
            {
                return false;
            }

            Device.TargetParameterGroup.OpenById(Device.ComponentId).Open("Position").SetValue(position.ToString("R", CultureInfo.InvariantCulture));
            Device.Apply();
            UpdateParameters(ParameterStatus.Valid);
            return true;
        }

        /// <summary>
        /// The drive voltage for the position; false for a position outside the travel range.
        /// </summary>
        public bool GetVoltageFromPosition(double position, ref double voltage)
        {
            double range = configuration.MaxPosition - configuration.MinPosition;
            if (range <= 0 || position < configuration.MinPosition || position > configuration.MaxPosition)
            {
                return false;
            }

            voltage = (position - configuration.MinPosition) / range * configuration.MaxVoltage;
            return true;
        }

        /// <summary>
        /// The time (milliseconds) a move between the positions takes until the drive has settled.
        /// </summary>
        public bool GetTravelTime(double fromPosition, double toPosition, ref double travelTime)
        {
            if (configuration.Speed <= 0)
            {
                return false;
            }

            travelTime = configuration.SettlingTime + Math.Abs(toPosition - fromPosition) / configuration.Speed;
            return true;
        }
    }
}

// Stand-in for an MTB axis component of the service: one axis of the microscope stand-in, either an axis (X or Y) of the stage, whose parameters carry the axis letter on the stage ("Position" is the stage's "PositionX"), or a single-axis drive such as the focus; positions can be taken relative to a reference position.
using System;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Hardware;
using ZENLELIO.MTB.Api;

namespace Zenlelio.Micro.Components.Mtb
{
    public class MtbAxis : MtbComponent, IMTBAxis, IMTBTrigger
    {
        private readonly string axis;

        private int triggerStepNumber;

        public MtbAxis(string componentId, Stage stage, string axis, SubHardwareManager manager)
            : base(componentId, stage, manager)
        {
            this.axis = axis;
        }

        /// <summary>
        /// An axis component over a single-axis drive, whose parameters carry no axis letter.
        /// </summary>
        protected MtbAxis(string componentId, Axis device, SubHardwareManager manager)
            : base(componentId, device, manager)
        {
            this.axis = string.Empty;
        }

        /// <summary>
        /// The position that the experiment takes as its reference (micrometers).
        /// </summary>
        public double ReferencePosition { get; set; }

        /// <summary>
        /// Whether positions sent through SetPosition are taken relative to ReferencePosition.
        /// </summary>
        public bool IsReferenceMode { get; set; }

        /// <summary>
        /// Whether the axis moves in its precise mode.
        /// </summary>
        public bool IsPrecise
        {
            get { return ComponentParameter("IsPrecise").ToBooleanValue(false); }
        }

        /// <summary>
        /// The component's "ContinualSpeed" parameter, holding the axis' actual continual speed.
        /// </summary>
        public Parameter ContinualSpeedParameter
        {
            get { return ComponentParameter("ContinualSpeed"); }
        }

        /// <summary>
        /// The position reached on this axis (micrometers).
        /// </summary>
        public double GetPosition()
        {
            Stage stage = Device as Stage;
            if (stage != null)
            {
                return axis == "X" ? stage.ActualPositionX : stage.ActualPositionY;
            }

            return ((Axis)Device).ActualPosition;
        }

        /// <summary>
        /// Moves the axis to the position (micrometers), taken relative to ReferencePosition in reference mode.
        /// </summary>
        public bool SetPosition(double position)
        {
            double target = IsReferenceMode ? ReferencePosition + position : position;
            Device.TargetParameterGroup.OpenById(Device.ComponentId).Open(GetDeviceParameterName("Position")).SetValue(target);
            Device.Apply();
            UpdateParameters(ParameterStatus.Valid);
            return true;
        }

        /// <summary>
        /// Moves to the position and waits for it at most timeout milliseconds: the stand-in's axes reach it at once.
        /// </summary>
        public bool SetPosition(double position, int timeout)
        {
            return SetPosition(position);
        }

        /// <summary>
        /// Starts the move to the position without waiting for it.
        /// </summary>
        public bool SetPositionAsync(double position)
        {
            return SetPosition(position);
        }

        /// <summary>
        /// Whether the axis is still on its way: the stand-in's axes are at their target once it is applied.
        /// </summary>
        public bool IsContinualPositionMoving
        {
            get { return false; }
        }

        /// <summary>
        /// The configuration of this axis: the stage's configuration of its X or Y axis, or the drive's own.
        /// </summary>
        public new AxisConfiguration Configuration
        {
            get
            {
                Stage stage = Device as Stage;
                if (stage != null)
                {
                    return axis == "X" ? stage.Configuration.XAxis : stage.Configuration.YAxis;
                }

                return ((Axis)Device).Configuration;
            }
        }

        public string PositionUnit
        {
            get { return Configuration.PositionUnit; }
        }

        public string ContinualSpeedUnit
        {
            get { return Configuration.ContinualSpeedUnit; }
        }

        /// <summary>
        /// The drive as the device host's interface reaches it (its continual speed and acceleration).
        /// </summary>
        public IMTBAxis Component
        {
            get { return this; }
        }

        public IMTBTrigger Trigger
        {
            get { return this; }
        }

        /// <summary>
        /// Whether the position the axis reports is valid: while its device is there and not on its way.
        /// </summary>
        public bool IsCurrentPositionValid
        {
            get { return Device.IsAlive && !IsContinualPositionMoving; }
        }

        /// <summary>
        /// The position the measuring system of the axis reads (the stand-in's axes measure where they stand).
        /// </summary>
        public double GetMeasurementPosition(string unit)
        {
            Axis drive = Device as Axis;
            return drive != null ? drive.ActualMeasurementPosition : GetPosition();
        }

        /// <summary>
        /// The origin of the positions: the reference position in reference mode, else the zero of the axis.
        /// </summary>
        public double GetMeasurementOrigin(string unit)
        {
            return IsReferenceMode ? ReferencePosition : 0.0;
        }

        /// <summary>
        /// Limits the step numbers of the trigger step definition; refused without a trigger line.
        /// </summary>
        public bool SetTriggerStepNumberLimits(int lowerLimit, int upperLimit)
        {
            return HasTrigger && lowerLimit <= upperLimit;
        }

        /// <summary>
        /// The step of the trigger step definition the axis stands at; refused without a trigger line.
        /// </summary>
        public bool SetTriggerStepNumber(int stepNumber)
        {
            if (!HasTrigger || stepNumber < 0)
            {
                return false;
            }

            triggerStepNumber = stepNumber;
            return true;
        }

        /// <summary>
        /// The step of the trigger step definition the axis stands at (0 until one is set).
        /// </summary>
        public int GetTriggerStepNumber()
        {
            return triggerStepNumber;
        }

        /// <summary>
        /// Sets the continual speed (in the axis' speed unit), kept within the configured range.
        /// </summary>
        public bool SetContinualSpeed(double speed)
        {
            AxisConfiguration configuration = Configuration;
            if (configuration.MaxContinualSpeed > 0.0)
            {
                speed = Math.Min(Math.Max(speed, configuration.MinContinualSpeed), configuration.MaxContinualSpeed);
            }

            Device.TargetParameterGroup.OpenById(Device.ComponentId).Open(GetDeviceParameterName("ContinualSpeed")).SetValue(speed);
            Device.Apply();
            UpdateParameters(ParameterStatus.Valid);
            return true;
        }

        /// <summary>
        /// The continual speed set last, else the fastest the axis goes.
        /// </summary>
        public double GetContinualSpeed(string unit)
        {
            double speed = ContinualSpeedParameter.ToDoubleValue(0.0);
            return speed > 0.0 ? speed : Configuration.MaxContinualSpeed;
        }

        public double GetContinualAcceleration(string unit)
        {
            return Configuration.ContinualAcceleration;
        }

        /// <summary>
        /// Software limits inside the travel range, lower and upper; none are set on the stand-in's axes until given.
        /// </summary>
        public double? SoftwareLimitLower { get; set; }

        public double? SoftwareLimitUpper { get; set; }

        public bool IsSwLimitEnabled(bool upper)
        {
            return (upper ? SoftwareLimitUpper : SoftwareLimitLower).HasValue;
        }

        /// <summary>
        /// The software limit, or the end of the travel range where none is set.
        /// </summary>
        public double GetSwLimit(bool upper)
        {
            double? limit = upper ? SoftwareLimitUpper : SoftwareLimitLower;
            return limit ?? (upper ? Configuration.MaxPosition : Configuration.MinPosition);
        }

        protected override string GetDeviceParameterName(string name)
        {
            return name + axis;
        }

        protected override string GetComponentParameterName(string deviceName)
        {
            return deviceName.EndsWith(axis) ? deviceName.Substring(0, deviceName.Length - axis.Length) : null;
        }

        /// <summary>
        /// The component parameter of the name, holding the device's actual value.
        /// </summary>
        private Parameter ComponentParameter(string name)
        {
            UpdateParameters(ParameterStatus.Valid);
            return GetParameter(name) ?? AddParameter(name);
        }
    }
}

// Stand-in for an MTB axis component of the service: one axis of the microscope stand-in, either an axis (X or Y) of the stage, whose parameters carry the axis letter on the stage ("Position" is the stage's "PositionX"), or a single-axis drive such as the focus; positions can be taken relative to a reference position.
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.Components.Mtb
{
    public class MtbAxis : MtbComponent
    {
        private readonly string axis;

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
        public void SetPosition(double position)
        {
            double target = IsReferenceMode ? ReferencePosition + position : position;
            Device.TargetParameterGroup.OpenById(Device.ComponentId).Open(GetDeviceParameterName("Position")).SetValue(target);
            Device.Apply();
            UpdateParameters(ParameterStatus.Valid);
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

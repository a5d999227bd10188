// Stand-in for an MTB stage axis component of the service: one axis (X or Y) of the stage of the microscope stand-in, whose parameters carry the axis letter on the stage ("Position" is the stage's "PositionX").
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
        /// The position reached on this axis (micrometers).
        /// </summary>
        public double GetPosition()
        {
            Stage stage = (Stage)Device;
            return axis == "X" ? stage.ActualPositionX : stage.ActualPositionY;
        }

        protected override string GetDeviceParameterName(string name)
        {
            return name + axis;
        }

        protected override string GetComponentParameterName(string deviceName)
        {
            return deviceName.EndsWith(axis) ? deviceName.Substring(0, deviceName.Length - axis.Length) : null;
        }
    }
}

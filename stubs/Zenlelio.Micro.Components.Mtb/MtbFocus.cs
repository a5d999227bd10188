// Stand-in for the MTB focus drive component of the service: the focus device of the microscope stand-in.
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.Components.Mtb
{
    public class MtbFocus : MtbComponent
    {
        public MtbFocus(string componentId, Focus focus, SubHardwareManager manager)
            : base(componentId, focus, manager)
        {
        }

        /// <summary>
        /// The z position reached (micrometers).
        /// </summary>
        public double GetPosition()
        {
            return ((Focus)Device).ActualPosition;
        }

        /// <summary>
        /// The z position that the experiment takes as its reference (micrometers).
        /// </summary>
        public double ReferencePosition { get; set; }

        /// <summary>
        /// Whether positions sent to the focus are taken relative to ReferencePosition.
        /// </summary>
        public bool IsReferenceMode { get; set; }
    }
}

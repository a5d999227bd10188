// Stand-in for the service's MTB shutter component: the shutter of the microscope stand-in, opened and closed through its "IsClosed" parameter; its light path links tell on which path (reflected or transmitted) it is mounted.
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.Components.Mtb
{
    public class MtbShutter : MtbComponent
    {
        public MtbShutter(string componentId, Shutter shutter, SubHardwareManager manager)
            : base(componentId, shutter, manager)
        {
        }

        /// <summary>
        /// The shutter device that this component drives (its light path links included).
        /// </summary>
        public Shutter Component
        {
            get { return (Shutter)Device; }
        }

        /// <summary>
        /// The changer position of the closed shutter (the open shutter stands at the next position).
        /// </summary>
        public int ClosedPosition
        {
            get { return 1; }
        }

        /// <summary>
        /// The changer position the shutter stands at: ClosedPosition when closed, the next one when open.
        /// </summary>
        public int GetPosition()
        {
            return Component.ActualIsClosed ? ClosedPosition : ClosedPosition + 1;
        }

        /// <summary>
        /// Drives the shutter closed or open; the stand-in reaches the state at once.
        /// </summary>
        public bool SetClosed(bool closed)
        {
            Component.IsClosed = closed;
            Component.Apply();
            UpdateParameters(ParameterStatus.Valid);
            return Component.ActualIsClosed == closed;
        }
    }
}

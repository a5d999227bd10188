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

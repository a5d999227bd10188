// Stand-in for the MTB focus drive component of the service: the focus device of the microscope stand-in, an axis whose load position is the lower end of its travel.
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Hardware;
using ZENLELIO.MTB.Api;

namespace Zenlelio.Micro.Components.Mtb
{
    public class MtbFocus : MtbAxis
    {
        public MtbFocus(string componentId, Focus focus, SubHardwareManager manager)
            : base(componentId, focus, manager)
        {
        }

        /// <summary>
        /// The focus drive's configuration (travel range, direction).
        /// </summary>
        public new FocusConfiguration Configuration
        {
            get { return ((Focus)Device).Configuration; }
        }

        /// <summary>
        /// Remembers the working position and lowers the focus to its load position.
        /// </summary>
        /// <summary>
        /// The focus mapping unit of the drive: the stand-in's focus drive has none.
        /// </summary>
        public IMTBFocusMapping Mapping
        {
            get { return null; }
        }

        public void GotoLoadPosition()
        {
            ((Focus)Device).Load().Execute();
            UpdateParameters(ParameterStatus.Valid);
        }
    }
}

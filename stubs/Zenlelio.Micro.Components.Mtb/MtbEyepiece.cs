// Stand-in for the service's MTB eyepiece component: the eyepiece of the microscope stand-in, with its depth of field and the total magnification seen through it.
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.Components.Mtb
{
    public class MtbEyepiece : MtbComponent
    {
        public MtbEyepiece(string componentId, Eyepiece eyepiece, SubHardwareManager manager)
            : base(componentId, eyepiece, manager)
        {
        }

        /// <summary>
        /// The eyepiece itself, as the MTB API object it stands for.
        /// </summary>
        public MtbEyepiece Component
        {
            get { return this; }
        }

        public double DepthOfField
        {
            get { return ((Eyepiece)Device).Configuration.DepthOfField; }
        }

        public double TotalMagnification
        {
            get { return ((Eyepiece)Device).TheoreticalTotalMagnification; }
        }
    }
}

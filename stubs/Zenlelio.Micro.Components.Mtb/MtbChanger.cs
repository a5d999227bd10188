// Stand-in for an MTB changer component of the service (objective turret, reflector or optovar changer): a changer of the microscope stand-in.
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.Components.Mtb
{
    public class MtbChanger : MtbComponent
    {
        public MtbChanger(string componentId, Changer changer, SubHardwareManager manager)
            : base(componentId, changer, manager)
        {
        }

        /// <summary>
        /// The 1-based position the changer stands at.
        /// </summary>
        public int GetPosition()
        {
            return ((Changer)Device).ActualPosition;
        }
    }
}

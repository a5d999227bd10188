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

        /// <summary>
        /// The names and the positions of the changer's elements.
        /// </summary>
        public new ChangerConfiguration Configuration
        {
            get { return ((Changer)Device).Configuration; }
        }

        /// <summary>
        /// The position that the group sets for this changer; success is false when it sets none.
        /// </summary>
        public int GetPositionByParameter(ParameterCollectionGroup group, out bool success)
        {
            Parameter parameter = FindPositionParameter(group);
            success = parameter != null;
            return success ? parameter.ToInt32Value(GetPosition()) : GetPosition();
        }

        /// <summary>
        /// The configuration of the element at the position the hardware state sets for this changer (the position
        /// it stands at when the state sets none); null when no element is configured there.
        /// </summary>
        public ChangerElementConfiguration GetChangerElementConfiguration(ParameterCollectionGroup hardwareState)
        {
            bool success;
            int position = GetPositionByParameter(hardwareState, out success);
            foreach (ChangerElementConfiguration element in Configuration.ChangerElements)
            {
                if (element.Position == position)
                {
                    return element;
                }
            }

            return null;
        }

        /// <summary>
        /// Moves the changer to the 1-based position; the stand-in reaches it at once.
        /// </summary>
        public bool SetPosition(short position)
        {
            Changer changer = (Changer)Device;
            changer.Position = position;
            changer.Apply();
            UpdateParameters(ParameterStatus.Valid);
            return changer.ActualPosition == position;
        }
    }
}

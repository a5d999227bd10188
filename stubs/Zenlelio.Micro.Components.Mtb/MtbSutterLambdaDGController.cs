// Stand-in for the service's MTB controller component of a Sutter Lambda DG light source: it keeps the ring buffer of shutter and filter states that hardware triggers step through, with its pointer; the stand-in has no trigger line, so buffer mode is refused.
using System.Collections.Generic;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.Components.Mtb
{
    public class MtbSutterLambdaDGController : MtbComponent
    {
        private readonly List<ParameterCollectionGroup> triggerBuffer = new List<ParameterCollectionGroup>();
        private int triggerBufferPointer;

        public MtbSutterLambdaDGController(string componentId, Device device, SubHardwareManager manager)
            : base(componentId, device, manager)
        {
        }

        /// <summary>
        /// The shutter and filter states the buffer starts from (null where none is given).
        /// </summary>
        public Parameter InitialShutterIsClosed { get; private set; }

        public Parameter InitialTransmissionFilterPosition { get; private set; }

        public Parameter InitialExcitationFilterPosition { get; private set; }

        /// <summary>
        /// Loads the parameter groups into the ring buffer, with the states to start from; refused
        /// when the list is longer than the device takes.
        /// </summary>
        public bool FillTriggerBuffer(List<ParameterCollectionGroup> parameterGroups, Parameter shutterIsClosed, Parameter transmissionFilterPosition, Parameter excitationFilterPosition)
        {
            if (parameterGroups == null || parameterGroups.Count > MaxTriggerPositionListLength)
            {
                return false;
            }

            triggerBuffer.Clear();
            triggerBuffer.AddRange(parameterGroups);
            triggerBufferPointer = 0;
            InitialShutterIsClosed = shutterIsClosed;
            InitialTransmissionFilterPosition = transmissionFilterPosition;
            InitialExcitationFilterPosition = excitationFilterPosition;
            return true;
        }

        public int GetTriggerBufferLength()
        {
            return triggerBuffer.Count;
        }

        /// <summary>
        /// Sets the entry the next trigger applies; an entry past the end is refused.
        /// </summary>
        public bool SetTriggerBufferPointer(byte pointer)
        {
            if (pointer >= triggerBuffer.Count)
            {
                return false;
            }

            triggerBufferPointer = pointer;
            return true;
        }

        /// <summary>
        /// Starts stepping through the filled buffer on triggers; refused without a trigger line
        /// or with an empty buffer.
        /// </summary>
        public bool StartTriggerBufferMode()
        {
            return HasTrigger && triggerBuffer.Count > 0;
        }

        /// <summary>
        /// Ends stepping; with clearBuffer the buffer is emptied as well.
        /// </summary>
        public bool StopTriggerBufferMode(bool clearBuffer)
        {
            if (clearBuffer)
            {
                triggerBuffer.Clear();
                triggerBufferPointer = 0;
            }

            return true;
        }
    }
}

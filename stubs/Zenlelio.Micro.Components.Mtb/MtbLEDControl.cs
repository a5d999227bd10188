// Stand-in for the service's MTB LED control component (the controller of an LED light source): it keeps the ring buffer of parameter groups that hardware triggers step through, with its pointer; the stand-in has no trigger line, so buffer mode is refused.
using System.Collections.Generic;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.Components.Mtb
{
    public class MtbLEDControl : MtbComponent
    {
        private readonly List<ParameterCollectionGroup> triggerBuffer = new List<ParameterCollectionGroup>();
        private byte triggerBufferPointer;

        public MtbLEDControl(string componentId, Device device, SubHardwareManager manager)
            : base(componentId, device, manager)
        {
        }

        /// <summary>
        /// The trigger input the buffer steps on.
        /// </summary>
        public string TriggerPortName { get; private set; }

        /// <summary>
        /// Empties the ring buffer and ties it to a trigger input.
        /// </summary>
        public void ResetTriggerBuffer(string triggerPortName)
        {
            TriggerPortName = triggerPortName;
            triggerBuffer.Clear();
            triggerBufferPointer = 0;
        }

        /// <summary>
        /// Fills the ring buffer and starts stepping on triggers; refused without a trigger line.
        /// </summary>
        public new bool StartTriggerBufferMode(List<ParameterCollectionGroup> parameterGroups)
        {
            if (!base.StartTriggerBufferMode(parameterGroups))
            {
                return false;
            }

            triggerBuffer.Clear();
            triggerBuffer.AddRange(parameterGroups);
            return true;
        }

        /// <summary>
        /// The buffer entry the next trigger applies.
        /// </summary>
        public byte GetTriggerBufferPointer()
        {
            return triggerBufferPointer;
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
    }
}

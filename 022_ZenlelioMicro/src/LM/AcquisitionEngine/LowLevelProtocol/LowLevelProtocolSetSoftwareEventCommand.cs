/*
 * A step that sets or resets a named software event, storing the target state as the text Set or
 * Reset.
 */
using System;

namespace Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol
{
    public class LowLevelProtocolSetSoftwareEventCommand : LowLevelProtocolCommand
    {
        /// <summary>
        /// A command built this way sets its event, because the status is true.
        /// </summary>
        public LowLevelProtocolSetSoftwareEventCommand()
         : this(string.Empty, "", "", true)
        {
        }

        public LowLevelProtocolSetSoftwareEventCommand(string owner = "", string name = "", string softwareEventName = "", bool eventStatus = true)
            : base(owner, name)
        {
            EventName = softwareEventName;
            EventStatus = eventStatus;
        }

        #region Properties

        /// <summary>
        /// gets the key/name of the Event to set. 
        /// </summary>
        public string EventName { get; set; }

        /// <summary>
        /// Gets the Status the Event shoul be set to.
        /// </summary>
        public bool EventStatus { get; set; }

        #endregion Properties

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            // attributes
            st.SetAttributeValue("EventName", EventName);
            st.SetAttributeValue("SetEventToStatus", EventStatus ? "Set" : "Reset");
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            // load attributes
            EventName = st.GetAttributeValue("EventName", string.Empty);
            // Only Set, compared without regard to case, reads as true; a missing attribute
            // defaults to Set and therefore to true, while Reset or any other text gives false.
            EventStatus = 0 == string.Compare(st.GetAttributeValue("SetEventToStatus", "Set"), "Set", StringComparison.OrdinalIgnoreCase);
        }
    }
}

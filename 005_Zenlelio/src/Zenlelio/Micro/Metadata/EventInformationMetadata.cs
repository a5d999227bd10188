/*
 * Groups nine optional per-event metadata blocks, each in its own backing field, with a lazily
 * creating property and a matching Has flag for each. Clone, clear, load and save all work on the
 * same nine fields, and each handles the base MetadataStore first. On load the element name
 * selects the block. On save each block is written under the same name it is loaded from.
 */
namespace Zenlelio.Micro.Metadata
{
    public class EventInformationMetadata : MetadataStore
    {
        #region Member
        /// <summary>
        /// All nine fields start null, and null means the block is absent; the Has properties,
        /// cloning and saving all treat it that way.
        /// </summary>
        private BleachingEventMetadata bleaching;
        private UserMarkerEventMetadata userMarker;
        private UserSettingEventMetadata userSetting;
        private IncubationRecordingEventMetadata incubationRecording;
        private LinkamRecordingEventMetadata linkamRecording;
        private FocusActionEventMetadata focusAction;
        private DigitalInputEventMetadata digitalInput;
        private ExecutionInformationEventMetadata executionInformation;
        private SetIntervalEventMetadata setInterval;
        #endregion // Member

        #region Properties

        public BleachingEventMetadata Bleaching
        {
            get
            {
                // Reading Bleaching creates an empty block, so afterwards HasBleaching is true
                // even if nothing was set on it.
                if (this.bleaching == null)
                    this.bleaching = new BleachingEventMetadata();
                return this.bleaching;
            }
        }

        /// <summary>
        /// Checks only whether the block object exists, not whether it carries any values.
        /// </summary>
        public bool HasBleaching
        {
            get { return this.bleaching != null; }
        }

        public UserMarkerEventMetadata UserMarker
        {
            get
            {
                if (this.userMarker == null)
                    this.userMarker = new UserMarkerEventMetadata();
                return this.userMarker;
            }
        }

        /// <summary>
        /// Like the other Has properties, this stays false only while UserMarker has not been read,
        /// loaded or cloned in since construction or the last clear.
        /// </summary>
        public bool HasUserMarker
        {
            get { return this.userMarker != null; }
        }

        public UserSettingEventMetadata UserSetting
        {
            get
            {
                if (this.userSetting == null)
                    this.userSetting = new UserSettingEventMetadata();
                return this.userSetting;
            }
        }

        public bool HasUserSetting
        {
            get { return this.userSetting != null; }
        }

        public IncubationRecordingEventMetadata IncubationRecording
        {
            get
            {
                // Creating the incubation block does not create its Components child; that child
                // is created in turn only when its own property is read.
                if (this.incubationRecording == null)
                    this.incubationRecording = new IncubationRecordingEventMetadata();
                return this.incubationRecording;
            }
        }

        public bool HasIncubationRecording
        {
            get { return this.incubationRecording != null; }
        }

        public LinkamRecordingEventMetadata LinkamRecording
        {
            get
            {
                if (this.linkamRecording == null)
                    this.linkamRecording = new LinkamRecordingEventMetadata();
                return this.linkamRecording;
            }
        }

        public bool HasLinkamRecording
        {
            get { return this.linkamRecording != null; }
        }

        public FocusActionEventMetadata FocusAction
        {
            get
            {
                if (this.focusAction == null)
                    this.focusAction = new FocusActionEventMetadata();
                return this.focusAction;
            }
        }

        public bool HasFocusAction
        {
            get { return this.focusAction != null; }
        }

        public DigitalInputEventMetadata DigitalInput
        {
            get
            {
                if (this.digitalInput == null)
                    this.digitalInput = new DigitalInputEventMetadata();
                return this.digitalInput;
            }
        }

        public bool HasDigitalInput
        {
            get { return this.digitalInput != null; }
        }

        public ExecutionInformationEventMetadata ExecutionInformation
        {
            get
            {
                if (this.executionInformation == null)
                    this.executionInformation = new ExecutionInformationEventMetadata();
                return this.executionInformation;
            }
        }

        public bool HasExecutionInformation
        {
            get { return this.executionInformation != null; }
        }
        public SetIntervalEventMetadata SetInterval
        {
            get
            {
                if (this.setInterval == null)
                    this.setInterval = new SetIntervalEventMetadata();
                return this.setInterval;
            }
        }

        /// <summary>
        /// Turns true as soon as SetInterval is read once, because the getter creates the block on
        /// that first read.
        /// </summary>
        public bool HasSetInterval
        {
            get { return this.setInterval != null; }
        }


        #endregion //Properties

        #region IXPersistable Members

        /// <summary>
        /// Builds an empty instance and lets AddClonedItems copy the base data and whichever blocks
        /// are present into it.
        /// </summary>
        public EventInformationMetadata Clone()
        {
            EventInformationMetadata imcm = new EventInformationMetadata();
            this.AddClonedItems(imcm);
            return imcm;
        }
        protected override void ClearCore()
        {
            // The base is cleared first; dropping the nine fields then makes every Has property
            // false until a getter is read again.
            base.ClearCore();
            this.bleaching = null;
            this.userMarker = null;
            this.userSetting = null;
            this.incubationRecording = null;
            this.linkamRecording = null;
            this.focusAction = null;
            this.digitalInput = null;
            this.executionInformation = null;
            this.setInterval = null;
        }

        protected override void AddClonedItems(MetadataStore store)
        {
            // Base items are copied before the blocks, the same order used in ClearCore and
            // SaveToXmlCore.
            base.AddClonedItems(store);

            EventInformationMetadata evi = store as EventInformationMetadata;
            if (evi != null)
            {
                // Each block is copied through its own Clone, so the copy shares no block object
                // with the original; absent blocks stay null in the copy.
                if (this.bleaching != null)
                    evi.bleaching = this.bleaching.Clone();
                if (this.userMarker != null)
                    evi.userMarker = this.userMarker.Clone();
                if (this.userSetting != null)
                    evi.userSetting = this.userSetting.Clone();
                if (this.incubationRecording != null)
                    evi.incubationRecording = this.incubationRecording.Clone();
                if (this.linkamRecording != null)
                    evi.linkamRecording = this.linkamRecording.Clone();
                if (this.focusAction != null)
                    evi.focusAction = this.focusAction.Clone();
                if (this.digitalInput != null)
                    evi.digitalInput = this.digitalInput.Clone();
                if (this.executionInformation != null)
                    evi.executionInformation = this.executionInformation.Clone();
                if (this.setInterval != null)
                    evi.setInterval = this.setInterval.Clone();
            }
        }

        protected override bool LoadSingleElement(IXStorage st1)
        {
            // The base class gets the first chance at the element; only names it does not handle
            // reach the switch.
            if (base.LoadSingleElement(st1))
                return true;
            bool isMine = true;
            switch (st1.Name)
            {
                // Each case loads through the property, which creates the block on demand, so any
                // block present in the data exists after loading.
                case "Bleaching":
                    st1.LoadElementData(this.Bleaching);
                    break;
                case "UserMarker":
                    st1.LoadElementData(this.UserMarker);
                    break;
                case "UserSetting":
                    st1.LoadElementData(this.UserSetting);
                    break;
                case "IncubationRecording":
                    st1.LoadElementData(this.IncubationRecording);
                    break;
                case "LinkamRecording":
                    st1.LoadElementData(this.LinkamRecording);
                    break;
                case "FocusAction":
                    st1.LoadElementData(this.FocusAction);
                    break;
                case "DigitalInput":
                    st1.LoadElementData(this.DigitalInput);
                    break;
                case "ExecutionInformation":
                    st1.LoadElementData(this.ExecutionInformation);
                    break;
                case "SetInterval":
                    st1.LoadElementData(this.SetInterval);
                    break;
                // Returning false tells the caller this element was not handled here.
                default:
                    isMine = false;
                    break;

            }
            return isMine;
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            // Fields are passed rather than properties, so saving never creates a block that was
            // not already there; the element names match the load cases one for one.
            st.SaveElementDataOrRemoveElement("Bleaching", this.bleaching);
            st.SaveElementDataOrRemoveElement("UserMarker", this.userMarker);
            st.SaveElementDataOrRemoveElement("UserSetting", this.userSetting);
            st.SaveElementDataOrRemoveElement("IncubationRecording", this.incubationRecording);
            st.SaveElementDataOrRemoveElement("LinkamRecording", this.linkamRecording);
            st.SaveElementDataOrRemoveElement("FocusAction", this.focusAction);
            st.SaveElementDataOrRemoveElement("DigitalInput", this.digitalInput);
            st.SaveElementDataOrRemoveElement("ExecutionInformation", this.executionInformation);
            st.SaveElementDataOrRemoveElement("SetInterval", this.setInterval);
        }
        #endregion
    }
}

/*
 * Wraps one incubation recording event around a single IncubationComponentsMetadata child that
 * holds the sensor entries. The child is created on the first read of Components. Clone, clear,
 * load and save extend the MetadataStore hooks for the "Components" element after the base has
 * done its part.
 */
namespace Zenlelio.Micro.Metadata
{
	public class IncubationRecordingEventMetadata : MetadataStore
    {
        #region Member
        /// <summary>
        /// Null until Components is read or loaded; ClearCore resets it to null.
        /// </summary>
        private IncubationComponentsMetadata components;
        #endregion

        #region Properties

        public IncubationComponentsMetadata Components
        {
            get
            {
                if (this.components == null)
                    this.components = new IncubationComponentsMetadata();
                return this.components;
            }
        }

        #endregion

        #region IXPersistable Members

        public IncubationRecordingEventMetadata Clone()
        {
            IncubationRecordingEventMetadata imcm = new IncubationRecordingEventMetadata();
            this.AddClonedItems(imcm);
            return imcm;
        }

        protected override void ClearCore()
        {
            base.ClearCore();
            this.components = null;
        }

        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);
            IncubationRecordingEventMetadata evi = store as IncubationRecordingEventMetadata;
            if (evi != null)
            {
                // A missing child stays missing in the copy; a present one is deep-copied together
                // with all its sensor entries.
                if (this.components != null)
                    evi.components = this.components.Clone();
            }
        }

        protected override bool LoadSingleElement(IXStorage st1)
        {
            if (base.LoadSingleElement(st1))
                return true;
            bool isMine = true;
            switch (st1.Name)
            {
                case "Components":
                    // Loading through the property creates the child if it does not exist yet.
                    st1.LoadElementData(this.Components);
                    break;
                default:
                    isMine = false;
                    break;
            }
            return isMine;
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            // The field is passed, so saving an event whose Components was never used does not
            // create one.
            st.SaveElementDataOrRemoveElement("Components", this.components);
        }

        #endregion

        protected override string[] GetSchemaPath()
        {
            // Overrides the base schema path with the single entry "IncubationRecordingEvent".
            return new string[] { "IncubationRecordingEvent" };
        }

    }
}

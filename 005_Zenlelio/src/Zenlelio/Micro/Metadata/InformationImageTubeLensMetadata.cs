/*
 * Links image information to a tube lens by id: each entry holds only an ObjectReference, and
 * GetTubeLens resolves it against an InstrumentMetadata's tube lens list. The collection persists
 * the entries as repeated "TubeLensRef" elements and clears existing content before it loads or
 * saves.
 */
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Metadata
{
    public class InformationImageTubeLensMetadata
    {
        #region Member

        private ObjectReference tubeLensRef;

        #endregion

        #region Properties

        public bool HasTubeLensRef
        {
            // Uses the field so the check never creates a reference; an existing reference with a
            // null or empty Id still counts as none.
            get { return this.tubeLensRef != null && !string.IsNullOrEmpty(this.tubeLensRef.Id); }
        }

        public ObjectReference TubeLensRef
        {
            get
            {
                if (this.tubeLensRef == null)
                    this.tubeLensRef = new ObjectReference();
                return this.tubeLensRef;
            }
            set { this.tubeLensRef = value; }
        }

        #endregion

        #region Instrument Metadata Utility Methods

        /// <summary>
        /// Returns null when there is no usable reference, when instrumentMetadata is null, or when
        /// it has no tube lenses; otherwise returns whatever TubeLenses.Find gives for the id.
        /// </summary>
        public InstrumentTubeLensMetadata GetTubeLens(InstrumentMetadata instrumentMetadata)
        {
            if (this.HasTubeLensRef == true)
            {
                string lensId = this.tubeLensRef.Id;
                if (instrumentMetadata != null && instrumentMetadata.HasTubeLenses == true)
                    return instrumentMetadata.TubeLenses.Find(lensId);
            }
            return null;
        }
        #endregion
        #region IXPersistable Members

        public InformationImageTubeLensMetadata Clone()
        {
            InformationImageTubeLensMetadata imcm = new InformationImageTubeLensMetadata();
            // The reference is cloned, so changing the copy's id leaves the original alone.
            if (this.tubeLensRef != null)
                imcm.tubeLensRef = tubeLensRef.Clone();
            return imcm;
        }

        #endregion


    }

    public class InformationImageTubeLensMetadataCollection : Collection<InformationImageTubeLensMetadata>, IXPersistable
    {
        public void AddReference(string id)
        {
            InformationImageTubeLensMetadata c = new InformationImageTubeLensMetadata();
            // The getter creates the reference, so the id can be set directly on a new entry.
            c.TubeLensRef.Id = id;
            this.Add(c);
        }
        public InformationImageTubeLensMetadataCollection Clone()
        {
            InformationImageTubeLensMetadataCollection col = new InformationImageTubeLensMetadataCollection();
            foreach (InformationImageTubeLensMetadata c in this)
            {
                col.Add(c.Clone());
            }
            return col;
        }

        #region IXPersistable Members

        public void LoadFromXml(IXStorage st)
        {
            // Clearing first makes a load replace the list instead of appending to it.
            this.Clear();
            foreach (IXStorage stc in st.GetElements("TubeLensRef") )
            {
                InformationImageTubeLensMetadata c = new InformationImageTubeLensMetadata();
                c.TubeLensRef.LoadFromXml(stc);
                this.Add(c);
            }
        }

        public void SaveToXml(IXStorage st)
        {
            // Existing child nodes are removed so the saved elements match the list in order and
            // count; every entry is written, even one with an empty id.
            st.RemoveNodes();
            foreach (InformationImageTubeLensMetadata c in this )
            {
                st.SaveAddElementData("TubeLensRef", c.TubeLensRef);
            }

        }


        #endregion

    }
}

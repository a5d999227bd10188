using System.Collections.ObjectModel;
namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Collection of <see cref="InstrumentCylindricalLensMetadata"/>.
    /// </summary>
    public class CylindricalLensMetadataCollection : Collection<InstrumentCylindricalLensMetadata>, IXPersistable
    {
        /// <summary>
        /// Gets an existing or adds a new <see cref="InstrumentCylindricalLensMetadata"/> with the given id.
        /// </summary>
        public InstrumentCylindricalLensMetadata Open(string id)
        {
            foreach (InstrumentCylindricalLensMetadata data in this)
            {
                // Ids are compared with ordinal, case-sensitive string equality; the first match
                // wins if ids repeat.
                if (data.Id == id)
                {
                    return data;
                }
            }
            // An unknown id adds a new lens, so Open never returns null, unlike Find.
            InstrumentCylindricalLensMetadata lensData = new InstrumentCylindricalLensMetadata();
            lensData.Id = id;
            this.Add(lensData);
            return lensData;
        }

        /// <summary>
        /// Finds the <see cref="InstrumentCylindricalLensMetadata"/> with the given id.
        /// </summary>
        /// <returns>The existing <see cref="InstrumentCylindricalLensMetadata"/> or null, if it cannot be found.</returns>
        public InstrumentCylindricalLensMetadata Find(string id)
        {
            // This searches the same way as Open but never adds an entry.
            foreach (InstrumentCylindricalLensMetadata data in this)
            {
                if (data.Id == id)
                {
                    return data;
                }
            }
            return null;
        }

        /// <summary>
        /// Clones this collection including the containing <see cref="InstrumentCylindricalLensMetadata"/> values.
        /// </summary>
        /// <returns>
        /// The cloned collection.
        /// </returns>
        public CylindricalLensMetadataCollection Clone()
        {
            CylindricalLensMetadataCollection clone = new CylindricalLensMetadataCollection();
            foreach (InstrumentCylindricalLensMetadata data in this)
            {
                // Each lens is deep cloned, so the two collections share no items.
                clone.Add(data.Clone());
            }
            return clone;
        }

        /// <summary>
        /// Loads the collection from the given XML storage.
        /// </summary>
        /// <param name="st">The storage to load from.</param>
        public void LoadFromXml(IXStorage st)
        {
            // Clearing first makes the loaded content replace the collection instead of adding to
            // it.
            this.Clear();
            foreach (IXStorage item in st.GetElements("CylindricalLens"))
            {
                // Each element becomes a new instance; repeated ids are kept as separate entries.
                InstrumentCylindricalLensMetadata data = new InstrumentCylindricalLensMetadata();
                data.LoadFromXml(item);
                this.Add(data);
            }
        }

        /// <summary>
        /// Saves the collection to the given XML storage.
        /// </summary>
        /// <param name="st">The storage to save to.</param>
        public void SaveToXml(IXStorage st)
        {
            // Existing child nodes are removed first so that lenses deleted since the last save do
            // not stay in the XML.
            st.RemoveNodes();
            foreach (InstrumentCylindricalLensMetadata data in this)
            {
                st.SaveAddElementData("CylindricalLens", data);
            }
        }
    }
}

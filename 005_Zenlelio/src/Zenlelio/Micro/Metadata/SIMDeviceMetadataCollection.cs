/*
 * Holds SIM device metadata entries with lookup by id, deep cloning and XML persistence. Open
 * returns the entry with a given id, creating and appending one if none exists, while Find returns
 * null when there is no match. LoadFromXml replaces the contents from "SIMDevice" elements, and
 * SaveToXml rewrites the storage with one such element per entry.
 */
namespace Zenlelio.Micro.Metadata
{
    #region Using Directives

    using System.Collections.ObjectModel;

    #endregion Using Directives.

    /// <summary>
    /// Collection of <see cref="InstrumentSIMDeviceMetadata"/>.
    /// </summary>
    public class SIMDeviceMetadataCollection : Collection<InstrumentSIMDeviceMetadata>, IXPersistable
    {
        #region Methods

        /// <summary>
        /// The first entry with a matching id wins; a new entry is appended, so later Open or Find
        /// calls with the same id return that instance.
        /// </summary>
        public InstrumentSIMDeviceMetadata Open(string id)
        {
            foreach (var obj in this)
            {
                if (obj.Id == id)
                {
                    return obj;
                }
            }
            var newObj = new InstrumentSIMDeviceMetadata();
            newObj.Id = id;
            this.Add(newObj);
            return newObj;
        }

        public InstrumentSIMDeviceMetadata Find(string id)
        {
            foreach (var obj in this)
            {
                if (obj.Id == id)
                {
                    return obj;
                }
            }
            return null;
        }

        /// <summary>
        /// Each entry is copied with its own Clone, so the new collection does not share entries
        /// with this one.
        /// </summary>
        public SIMDeviceMetadataCollection Clone()
        {
            var clone = new SIMDeviceMetadataCollection();
            foreach (var obj in this)
            {
                clone.Add(obj.Clone());
            }
            return clone;
        }

        #endregion Methods.

        #region IXPersistable Members

        public void LoadFromXml(IXStorage st)
        {
            // The collection is cleared first, so loading replaces the entries rather than adding
            // to them.
            this.Clear();
            foreach (IXStorage node in st.GetElements("SIMDevice"))
            {
                var simDeviceMetadata = new InstrumentSIMDeviceMetadata();
                simDeviceMetadata.LoadFromXml(node);
                this.Add(simDeviceMetadata);
            }
        }

        public void SaveToXml(IXStorage st)
        {
            // Existing nodes are removed first, so entries dropped from the collection do not
            // remain in the storage.
            st.RemoveNodes();
            foreach (var simDeviceMetadata in this)
            {
                st.SaveAddElementData("SIMDevice", simDeviceMetadata);
            }
        }

        #endregion
    }
}

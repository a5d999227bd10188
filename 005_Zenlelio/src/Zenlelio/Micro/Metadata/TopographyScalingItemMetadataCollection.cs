/*
 * Keeps an ordered list of scaling entries keyed by Id and persisted as repeated Item child
 * elements. Lookups scan in order using case-sensitive string equality, so when Ids are duplicated
 * the first match wins. Loading clears the list and saving removes existing children, so each
 * replaces the earlier content.
 */
using System.Collections.ObjectModel;
using CyriTix;

namespace Zenlelio.Micro.Metadata
{
    public class TopographyScalingItemMetadataCollection : Collection<TopographyScalingItemMetadata>, IXPersistable
    {
        /// <summary>
        /// Works as get-or-create: returns the first entry whose Id equals id, or appends a new
        /// entry with that Id and returns it. Open("z") on an empty list adds one item, and a
        /// second Open("z") returns that same item.
        /// </summary>
        public TopographyScalingItemMetadata Open(string id)
        {
            foreach (TopographyScalingItemMetadata item in this)
            {
                if (item.Id == id)
                {
                    return item;
                }
            }

            TopographyScalingItemMetadata meta = new TopographyScalingItemMetadata();
            meta.Id = id;

            this.Add(meta);
            return meta;
        }

        public TopographyScalingItemMetadata Find(string id)
        {
            foreach (TopographyScalingItemMetadata item in this)
            {
                if (item.Id == id)
                {
                    return item;
                }
            }

            // Unlike Open, a miss leaves the collection unchanged.
            return null;
        }

        public TopographyScalingItemMetadataCollection Clone()
        {
            TopographyScalingItemMetadataCollection clone = new TopographyScalingItemMetadataCollection();

            foreach (TopographyScalingItemMetadata item in this)
            {
                clone.Add(item.Clone());
            }

            return clone;
        }

        public void LoadFromXml(IXStorage st)
        {
            this.Clear();

            foreach (IXStorage ist in st.GetElements("Item"))
            {
                TopographyScalingItemMetadata item = new TopographyScalingItemMetadata();
                item.LoadFromXml(ist);

                this.Add(item);
            }
        }

        public void SaveToXml(IXStorage st)
        {
            st.RemoveNodes();
            foreach (TopographyScalingItemMetadata item in this)
            {
                st.SaveAddElementData("Item", item);
            }
        }
    }
}

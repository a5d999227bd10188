/*
 * Keeps an ordered list of light source settings that is deep-copied item by item and persisted as
 * one "LightSourceSettings" element per item. SaveToXml first removes the target's child nodes and
 * LoadFromXml first clears the list, so both replace content rather than merge it.
 */
namespace Zenlelio.Micro.Metadata
{
    using System.Collections.ObjectModel;

    public class LightSourcesSettingsMetadata : Collection<LightSourceSettingsMetadata>, IXPersistable
    {
        public LightSourcesSettingsMetadata Clone()
        {
            LightSourcesSettingsMetadata clone = new LightSourcesSettingsMetadata();
            foreach (LightSourceSettingsMetadata item in this)
            {
                // Each item is cloned, so the copy shares no settings objects with this list.
                clone.Add(item.Clone());
            }

            return clone;
        }

        public void SaveToXml(IXStorage st)
        {
            st.RemoveNodes();
            foreach (LightSourceSettingsMetadata item in this)
            {
                st.SaveAddElementData("LightSourceSettings", item);
            }
        }

        public void LoadFromXml(IXStorage st)
        {
            this.Clear();
            foreach (IXStorage item1 in st.GetElements("LightSourceSettings"))
            {
                LightSourceSettingsMetadata item = new LightSourceSettingsMetadata();
                item.LoadFromXml(item1);
                this.Add(item);
            }
        }
    }
}

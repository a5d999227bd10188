/*
 * Keeps feature header descriptors in an observable list and persists each one as a FeatureHeader
 * child element. Loading clears the list first, so the result mirrors the stored elements in
 * document order. Saving removes existing nodes before adding one element per descriptor.
 */
using System;
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Analyzing
{
    [Serializable]
    public class FeatureHeaderDescriptorCollection : ObservableCollection<FeatureHeaderDescriptor>, IXPersistable
    {
        public void LoadFromXml(IXStorage st)
        {
            this.Clear();
            foreach(var e in st.GetElements("FeatureHeader"))
            {
                var descriptor = new FeatureHeaderDescriptor();
                descriptor.LoadFromXml(e);
                this.Add(descriptor);
            }
        }

        public void SaveToXml(IXStorage st)
        {
            st.RemoveNodes();
            foreach(var descriptor in this.Items)
            {
                st.SaveAddElementData("FeatureHeader", descriptor);
            }
        }
    }
}

/*
 * Node in a tree of named data entries. Each item carries a key, name, path and an arbitrary data
 * object, and owns a keyed collection of child items. Derived types hook in through the virtual
 * Core methods, which the public document and XML methods only forward to.
 */
using System;

namespace Zenlelio.Micro.Data
{
    public class DataItem : IXPersistable
    {
        DataItemCollection dataItems = new DataItemCollection();
        object data;

        public String Key { get; set; }
        public String Name { get; set; }
        public String ItemPath { get; set; }
        public Type DataItemType { get; set; }
        public DataItemCollection DataItems { get { return dataItems; } }

        public object Data
        {
            get { return data; }
            set
            {
                // This is a reference comparison. Assigning the same instance does not fire
                // OnDataChanged, but assigning a new box holding an equal value does.
                if (data != value)
                {
                    data = value;
                    OnDataChanged();
                }
            }
        }

        public bool IsEmpty
        {
            get
            {
                if (Data != null)
                    return false;
                else
                    return true;
            }
        }

        public bool HasItems()
        {
            if (dataItems.Count == 0)
                return false;
            else
                return true;
        }

        public object GetDocument()
        {
            return GetDocumentCore(); 
        }

        public void LoadFromXml(IXStorage st)
        {
            LoadFromXmlCore(st);
        }

        public void SaveToXml(IXStorage st)
        {
            SaveToXmlCore(st);
        }

        #region overwritable

        protected virtual void OnDataChanged()
        {
        }

        protected virtual object GetDocumentCore()
        {
            return this.Data;
        }

        /// <summary>
        /// Missing elements fall back to empty strings; the Path element maps to ItemPath.
        /// </summary>
        protected virtual void LoadFromXmlCore(IXStorage st)
        {
            Key = st.GetElementValue("Key", String.Empty);
            Name = st.GetElementValue("Name", String.Empty);
            ItemPath = st.GetElementValue("Path", String.Empty);
        }

        /// <summary>
        /// The base writes only Key, Name and Path; Data, DataItemType and child items are not
        /// written here.
        /// </summary>
        protected virtual void SaveToXmlCore(IXStorage st)
        {
            st.SetElementValue("Key", Key);
            st.SetElementValue("Name", Name);
            st.SetElementValue("Path", ItemPath);
        }

        #endregion
    }
}

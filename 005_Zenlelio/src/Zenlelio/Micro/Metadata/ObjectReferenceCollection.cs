using System;
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// References to metadata objects by their ids, each stored as an element of the given name
    /// ("EmissionFilterRef" …).
    /// </summary>
    public class ObjectReferenceCollection : Collection<ObjectReference>, IXPersistable
    {
        private readonly string elementName;

        public ObjectReferenceCollection(string elementName)
        {
            this.elementName = elementName;
        }

        /// <summary>
        /// Gets the name of the element of each reference.
        /// </summary>
        public string ElementName
        {
            get { return this.elementName; }
        }

        /// <summary>
        /// Returns the first reference with the given id, or null.
        /// </summary>
        public ObjectReference FindById(string id)
        {
            foreach (ObjectReference reference in this)
            {
                if (reference != null && string.Equals(reference.Id, id, StringComparison.Ordinal))
                {
                    return reference;
                }
            }

            return null;
        }

        public ObjectReferenceCollection Clone()
        {
            var clone = new ObjectReferenceCollection(this.elementName);
            foreach (ObjectReference reference in this)
            {
                clone.Add(reference.Clone());
            }

            return clone;
        }

        public void LoadFromXml(IXStorage st)
        {
            this.Clear();
            foreach (IXStorage st1 in st.GetElements(this.elementName))
            {
                var reference = new ObjectReference();
                reference.LoadFromXml(st1);
                this.Add(reference);
            }
        }

        public void SaveToXml(IXStorage st)
        {
            st.RemoveNodes();
            foreach (ObjectReference reference in this)
            {
                st.SaveAddElementData(this.elementName, reference);
            }
        }
    }
}

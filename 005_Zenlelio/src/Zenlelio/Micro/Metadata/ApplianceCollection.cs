using System;
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// The appliances of an image, each with a unique id, stored as "Appliance" elements.
    /// </summary>
    public class ApplianceCollection : Collection<Appliance>, IXPersistable
    {
        private const string ElementName = "Appliance";

        /// <summary>
        /// Returns the appliance of the given id, or null.
        /// </summary>
        public Appliance Find(string id)
        {
            foreach (Appliance appliance in this)
            {
                if (string.Equals(appliance.Id, id, StringComparison.Ordinal))
                {
                    return appliance;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the appliance of the given id, added when missing.
        /// </summary>
        public Appliance Open(string id)
        {
            Appliance appliance = this.Find(id);
            if (appliance == null)
            {
                appliance = new Appliance { Id = id };
                this.Add(appliance);
            }

            return appliance;
        }

        /// <summary>
        /// Removes the appliance of the given id; returns whether there was one.
        /// </summary>
        public bool Remove(string id)
        {
            Appliance appliance = this.Find(id);
            return appliance != null && this.Remove(appliance);
        }

        public ApplianceCollection Clone()
        {
            var clone = new ApplianceCollection();
            foreach (Appliance appliance in this)
            {
                clone.Add(appliance.Clone());
            }

            return clone;
        }

        public void LoadFromXml(IXStorage st)
        {
            this.Clear();
            foreach (IXStorage element in st.GetElements(ElementName))
            {
                var appliance = new Appliance();
                appliance.LoadFromXml(element);
                this.Add(appliance);
            }
        }

        public void SaveToXml(IXStorage st)
        {
            st.RemoveNodes();
            foreach (Appliance appliance in this)
            {
                st.SaveAddElementData(ElementName, appliance);
            }
        }
    }
}

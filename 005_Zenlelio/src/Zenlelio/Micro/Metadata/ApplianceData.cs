using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// The data of an appliance: one element per kind of data ("SIMData", "TopographyData" …).
    /// Elements whose type is marked with <see cref="ApplianceMetadataAttribute"/> are loaded as
    /// that type; the others are kept as they were read and written back unchanged.
    /// </summary>
    public class ApplianceData : IXPersistable
    {
        private static Dictionary<string, Type> applianceTypes;

        /// <summary>
        /// The data by element name, in the order read or set.
        /// </summary>
        private readonly List<KeyValuePair<string, object>> items = new List<KeyValuePair<string, object>>();

        /// <summary>
        /// Gets whether the data holds any element.
        /// </summary>
        public bool HasContent
        {
            get { return this.items.Count > 0; }
        }

        /// <summary>
        /// Gets the first data element: a metadata store of a marked type, or the storage of an
        /// element of unknown type; null when empty.
        /// </summary>
        public object Content
        {
            get { return this.items.Count > 0 ? this.items[0].Value : null; }
        }

        /// <summary>
        /// Gets whether the data holds SIM data.
        /// </summary>
        public bool HasSIMData
        {
            get { return this.SIMData != null; }
        }

        /// <summary>
        /// Gets or sets the SIM data (element "SIMData"), or null.
        /// </summary>
        public AppliancesSIMMetadata SIMData
        {
            get { return this.GetApplianceData("SIMData") as AppliancesSIMMetadata; }
            set { this.SetApplianceData("SIMData", value); }
        }

        /// <summary>
        /// Gets whether the data holds SEM data.
        /// </summary>
        public bool HasSEMData
        {
            get { return this.SEMData != null; }
        }

        /// <summary>
        /// Gets or sets the SEM data (element "SEMData"), or null.
        /// </summary>
        public AppliancesSEMMetadata SEMData
        {
            get { return this.GetApplianceData("SEMData") as AppliancesSEMMetadata; }
            set { this.SetApplianceData("SEMData", value); }
        }

        /// <summary>
        /// Gets whether the data holds shuttle and find data.
        /// </summary>
        public bool HasShuttleAndFindData
        {
            get { return this.ShuttleAndFindData != null; }
        }

        /// <summary>
        /// Gets or sets the shuttle and find data (element "ShuttleAndFindData"), or null.
        /// </summary>
        public AppliancesShuttleAndFindMetadata ShuttleAndFindData
        {
            get { return this.GetApplianceData("ShuttleAndFindData") as AppliancesShuttleAndFindMetadata; }
            set { this.SetApplianceData("ShuttleAndFindData", value); }
        }

        /// <summary>
        /// Gets whether the data holds physiology settings.
        /// </summary>
        public bool HasPhysiologyMetadata
        {
            get { return this.PhysiologyMetadata != null; }
        }

        /// <summary>
        /// Gets or sets the physiology settings (element "PhysiologyData"), or null.
        /// </summary>
        public AppliancesPhysiologyMetadata PhysiologyMetadata
        {
            get { return this.GetApplianceData("PhysiologyData") as AppliancesPhysiologyMetadata; }
            set { this.SetApplianceData("PhysiologyData", value); }
        }

        /// <summary>
        /// Gets the data of the given element, or null.
        /// </summary>
        public object GetApplianceData(string elementName)
        {
            int index = this.IndexOf(elementName);
            return index >= 0 ? this.items[index].Value : null;
        }

        /// <summary>
        /// Sets (or, with null, removes) the data of the given element.
        /// </summary>
        public void SetApplianceData(string elementName, object data)
        {
            if (string.IsNullOrEmpty(elementName))
            {
                throw new ArgumentNullException("elementName");
            }

            int index = this.IndexOf(elementName);
            if (data == null)
            {
                if (index >= 0)
                {
                    this.items.RemoveAt(index);
                }

                return;
            }

            if (!(data is IXPersistable) && !(data is IXStorage))
            {
                throw new ArgumentException("Appliance data must be persistable.", "data");
            }

            var item = new KeyValuePair<string, object>(elementName, data);
            if (index >= 0)
            {
                this.items[index] = item;
            }
            else
            {
                this.items.Add(item);
            }
        }

        public ApplianceData Clone()
        {
            var clone = new ApplianceData();
            foreach (KeyValuePair<string, object> item in this.items)
            {
                object data = item.Value;
                var storage = data as IXStorage;
                if (storage != null)
                {
                    data = storage.Clone();
                }
                else
                {
                    // A marked store is copied through its XML form.
                    var copy = (IXPersistable)Activator.CreateInstance(data.GetType());
                    var xml = new XStorage(item.Key);
                    ((IXPersistable)data).SaveToXml(xml);
                    copy.LoadFromXml(xml);
                    data = copy;
                }

                clone.items.Add(new KeyValuePair<string, object>(item.Key, data));
            }

            return clone;
        }

        public void LoadFromXml(IXStorage st)
        {
            this.items.Clear();
            foreach (IXStorage element in st.GetElements())
            {
                Type type;
                object data;
                if (GetApplianceTypes().TryGetValue(element.Name, out type))
                {
                    var store = (IXPersistable)Activator.CreateInstance(type);
                    store.LoadFromXml(element);
                    data = store;
                }
                else
                {
                    data = element.Clone();
                }

                this.items.Add(new KeyValuePair<string, object>(element.Name, data));
            }
        }

        public void SaveToXml(IXStorage st)
        {
            st.RemoveNodes();
            foreach (KeyValuePair<string, object> item in this.items)
            {
                var storage = item.Value as IXStorage;
                if (storage != null)
                {
                    st.AddElement(item.Key).MergeAddXmlContent(storage);
                }
                else
                {
                    st.SaveAddElementData(item.Key, (IXPersistable)item.Value);
                }
            }
        }

        private int IndexOf(string elementName)
        {
            return this.items.FindIndex(item => string.Equals(item.Key, elementName, StringComparison.Ordinal));
        }

        /// <summary>
        /// The persistable types of this assembly marked with <see cref="ApplianceMetadataAttribute"/>,
        /// by element name.
        /// </summary>
        private static Dictionary<string, Type> GetApplianceTypes()
        {
            if (applianceTypes == null)
            {
                Type[] types;
                try
                {
                    types = typeof(ApplianceData).Assembly.GetTypes();
                }
                catch (System.Reflection.ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }

                var found = new Dictionary<string, Type>(StringComparer.Ordinal);
                foreach (Type type in types)
                {
                    ApplianceMetadataAttribute attribute;
                    try
                    {
                        attribute = (ApplianceMetadataAttribute)Attribute.GetCustomAttribute(type, typeof(ApplianceMetadataAttribute), false);
                    }
                    catch (System.IO.FileNotFoundException)
                    {
                        // The type's attributes come from an assembly this host lacks (WPF under Mono); it carries no mark.
                        continue;
                    }
                    catch (TypeLoadException)
                    {
                        // Likewise for an attribute type that the runtime stand-in assembly lacks (WPF under Mono).
                        continue;
                    }

                    if (attribute != null && typeof(IXPersistable).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
                    {
                        found[attribute.ElementName] = type;
                    }
                }

                // The SIM, SEM, shuttle and find and physiology data carry no mark of their own.
                if (!found.ContainsKey("SIMData"))
                {
                    found["SIMData"] = typeof(AppliancesSIMMetadata);
                }

                if (!found.ContainsKey("SEMData"))
                {
                    found["SEMData"] = typeof(AppliancesSEMMetadata);
                }

                if (!found.ContainsKey("ShuttleAndFindData"))
                {
                    found["ShuttleAndFindData"] = typeof(AppliancesShuttleAndFindMetadata);
                }

                if (!found.ContainsKey("PhysiologyData"))
                {
                    found["PhysiologyData"] = typeof(AppliancesPhysiologyMetadata);
                }

                applianceTypes = found;
            }

            return applianceTypes;
        }
    }
}

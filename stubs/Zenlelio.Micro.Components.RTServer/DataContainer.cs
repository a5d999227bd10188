// Stand-in for the real-time server's data container: named attributes and keyed data values, written to and read from one XML element named DataContainer (the form in which containers travel over the fast connection).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.Micro.Components.RTServer
{
    public class DataContainer
    {
        private const string RootName = "DataContainer";
        private const string DataElement = "Data";
        private const string KeyAttribute = "Key";

        private readonly Dictionary<string, string> attributes = new Dictionary<string, string>();
        private readonly Dictionary<string, DataContainerElement> data = new Dictionary<string, DataContainerElement>();

        /// <summary>
        /// Every data value by its key.
        /// </summary>
        public IDictionary<string, DataContainerElement> AllData
        {
            get { return data; }
        }

        public void SetAttribute(string name, string value)
        {
            attributes[name] = value;
        }

        /// <summary>
        /// The attribute's value; an empty text when the container has no such attribute.
        /// </summary>
        public string GetAttribute(string name)
        {
            string value;
            return attributes.TryGetValue(name, out value) ? value : string.Empty;
        }

        public void AddData(string key, object value)
        {
            data.Add(key, new DataContainerElement(key, value));
        }

        /// <summary>
        /// Sets the value under the key, adding the key when it is not there yet.
        /// </summary>
        public void SetDataValue(string key, object value)
        {
            DataContainerElement element = Find(key, false);
            if (element == null)
            {
                AddData(key, value);
            }
            else
            {
                element.Value = value;
            }
        }

        /// <summary>
        /// The value under the key (compared ignoring case if asked); null when the container has no such key.
        /// </summary>
        public object GetDataValue(string key, bool ignoreCase = false)
        {
            DataContainerElement element = Find(key, ignoreCase);
            return element == null ? null : element.Value;
        }

        public string SaveToXmlString()
        {
            XStorage storage = new XStorage(RootName);
            foreach (KeyValuePair<string, string> attribute in attributes)
            {
                storage.SetAttributeValue(attribute.Key, attribute.Value);
            }

            foreach (DataContainerElement element in data.Values)
            {
                IXStorage elementStorage = storage.AddElement(DataElement);
                DataContainerElement.SerializeObject(elementStorage, element.Value);
                elementStorage.SetAttributeValue(KeyAttribute, element.Key);
            }

            return storage.Xml;
        }

        /// <summary>
        /// Replaces attributes and data with those of the XML text; a value whose type is unknown is read as null.
        /// </summary>
        public void LoadFromXmlString(string xml)
        {
            attributes.Clear();
            data.Clear();

            IXStorage storage = XStorage.Parse(xml);
            foreach (string name in storage.GetAttributeNames())
            {
                attributes[name] = storage.GetAttributeValue(name, string.Empty);
            }

            foreach (IXStorage elementStorage in storage.GetElements(DataElement))
            {
                object value;
                DataContainerElement.DeserializeObject(elementStorage, out value);
                SetDataValue(elementStorage.GetAttributeValue(KeyAttribute, string.Empty), value);
            }
        }

        private DataContainerElement Find(string key, bool ignoreCase)
        {
            DataContainerElement element;
            if (data.TryGetValue(key, out element))
            {
                return element;
            }

            return ignoreCase ? data.Values.FirstOrDefault(e => string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase)) : null;
        }
    }
}
